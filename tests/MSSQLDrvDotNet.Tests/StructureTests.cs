/*
 * Exercises the driver's structure objects against the test database through TestStorage, which
 * opens its own connection in each test and logs off when disposed. Each test creates rows under
 * unique names or random IDs, changes them, and reads them back through a new container or a new
 * object, so the values checked come from the database and not from the cached instance. Drops are
 * checked with count queries on the child tables, so deleted dependants are seen directly.
 * NewDevice, Count, Group and FindSession are the shared helpers, and the assembly runs the tests
 * one at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using MSSQLDrvDotNet;
using Xunit;

namespace MSSQLDrvDotNet.Tests
{
    /// <summary>
    /// The structure jobs of the driver against the MySQL schema: users, devices, adapters,
    /// parameters, measures, jobs and actions, the group tree and the log.
    /// </summary>
    public class StructureTests
    {
        /// <summary>
        /// Format "N" gives 32 hex digits without hyphens, and the first eight are kept. "Op"
        /// therefore becomes a ten-character login that is unlikely to clash with rows from earlier
        /// runs in the shared database.
        /// </summary>
        static string Unique(string APrefix) => APrefix + Guid.NewGuid().ToString("N").Substring(0, 8);

        [Fact]
        public void UsersAreCreatedFoundUpdatedAndDropped()
        {
            using (var stg = new TestStorage())
            {
                string login = Unique("Op");
                // The count is taken first, so the check below holds however many users the
                // database already has.
                int count = stg.Users.Count;
                User u = stg.Users.CreateUser(login, "Operator", "secret", UserPermission.Manager);
                Assert.NotNull(u);
                Assert.Equal(count + 1, stg.Users.Count);
                // Searching with the upper-cased login must find the same ID, so the lookup has to
                // ignore case.
                Assert.Equal(u.ID, stg.Users.ByLogin(login.ToUpper()).ID);
                // The new user is appended to the end of the cached list as the same instance that
                // CreateUser returned.
                Assert.Same(u, stg.Users.ByIndex(stg.Users.Count - 1));

                u.Name = "Chief";
                u.Password = "other";
                u.Permission = UserPermission.User;
                Assert.True(u.Update());
                // A new Users container reads the rows again, so the changed fields are compared
                // as they were stored.
                User again = new Users(stg).ByLogin(login);
                Assert.Equal(("Chief", "other", UserPermission.User), (again.Name, again.Password, again.Permission));

                Assert.True(u.Drop());
                // A user that can no longer be read keeps no rights.
                Assert.Equal(("", UserPermission.User), (u.Login, u.Permission));
                Assert.Null(new Users(stg).ByLogin(login));
                // An unknown login gives null rather than an exception.
                Assert.Null(stg.Users.ByLogin("nobody-" + login));
            }
        }

        static Device NewDevice(TestStorage AStg, string AName)
        {
            Device d = AStg.Devices.CreateDevice();
            d.Name = AName;
            d.DeviceType = "Counter";
            d.CLSID = HostInstall.CounterCLSID;
            d.Info = "on the wall";
            d.Data = "raw\u0001data";
            Assert.True(d.Update());
            return d;
        }

        /// <summary>
        /// Appends the table and condition to "select count(*) from ", for example
        /// "ADAPTER_PARAMETERS where ID_ADAPTER = 12". The boxed scalar is converted to long so it
        /// compares with 0L.
        /// </summary>
        static long Count(TestStorage AStg, string AFromWhere) => Convert.ToInt64(AStg.Scalar("select count(*) from " + AFromWhere));

        [Fact]
        public void DevicesAreStoredCopiedAndDropped()
        {
            using (var stg = new TestStorage())
            {
                Device d = NewDevice(stg, Unique("Dev"));
                Assert.True(d.ID > 0);
                Device read = new Devices(stg).ByID(d.ID);
                Assert.Equal((d.Name, "Counter", HostInstall.CounterCLSID, "on the wall", "raw\u0001data"),
                    (read.Name, read.DeviceType, read.CLSID, read.Info, read.Data));

                // One adapter with two parameters gives the copy a nested structure to reproduce.
                ParameterGroup g = d.ParameterGroups.CreateParameterGroup();
                g.Parameters.CreateParameter();
                g.Parameters.CreateParameter();
                // The copy gets a new ID but keeps the name, the adapter and both of its
                // parameters.
                Device copy = stg.CopyDevice(d.ID);
                Assert.NotNull(copy);
                Assert.NotEqual(d.ID, copy.ID);
                Assert.Equal(d.Name, new Devices(stg).ByID(copy.ID).Name);
                Assert.Equal(1, copy.ParameterGroups.Count);
                Assert.Equal(2, copy.ParameterGroups.ByIndex(0).Parameters.Count);
                // A driver that has not read its devices yet copies one too.
                using (var fresh = new TestStorage())
                    Assert.NotNull(fresh.CopyDevice(d.ID));

                Assert.True(d.Drop());
                Assert.Null(new Devices(stg).ByID(d.ID));
                // Copying a device that no longer exists yields null.
                Assert.Null(stg.CopyDevice(d.ID));
                // The device's adapters and their parameters go with it.
                stg.EnumAdapters_Unbuffered(d.ID, out List<TDB_AdapterRec> adapters);
                Assert.Empty(adapters);
                // The parameter group's ID is the adapter ID in ADAPTER_PARAMETERS, so this counts
                // the parameters left under the dropped adapter.
                Assert.Equal(0L, Count(stg, "ADAPTER_PARAMETERS where ID_ADAPTER = " + g.ID));
            }
        }

        [Fact]
        public void CreateDeviceWithIDInsertsThenRewrites()
        {
            using (var stg = new TestStorage())
            {
                // Next(90000) returns 0 to 89999, so the ID lies between 900000 and 989999, well
                // above 32767.
                int id = 900000 + new Random().Next(90000);
                Assert.Equal(ReplSupportResult.OK, stg.CreateDeviceWithID(id, "First", 3, "Counter", HostInstall.CounterCLSID, "d1", "x1"));
                Device listed = stg.Devices.ByID(id);
                Assert.Equal(("First", "Counter", "d1"), (listed.Name, listed.DeviceType, listed.Info));
                // A second call with the same ID rewrites the row. The assertion below expects the
                // name, info and data to change while the device type stays "Counter".
                Assert.Equal(ReplSupportResult.OK, stg.CreateDeviceWithID(id, "Second", 3, "Other", "", "d2", "x2"));
                Device read = new Devices(stg).ByID(id);
                Assert.Equal(("Second", "Counter", "d2", "x2"), (read.Name, read.DeviceType, read.Info, read.Data));
                // An adapter of a device whose ID is above 32767 is updated too.
                ParameterGroup g = read.ParameterGroups.CreateParameterGroup();
                g.Name = "Feeder";
                Assert.True(g.Update());
                // A ParameterGroup built from the storage, device ID and adapter ID reads the
                // adapter again, which shows that the update reached the row.
                Assert.Equal("Feeder", new ParameterGroup(stg, id, g.ID).Name);
            }
        }

        [Fact]
        public void AdaptersAreCreatedFoundUpdatedAndDropped()
        {
            using (var stg = new TestStorage())
            {
                Device d = NewDevice(stg, Unique("Dev"));
                ParameterGroup g = d.ParameterGroups.CreateParameterGroup();
                Assert.NotNull(g);
                // ByID returns the very instance that CreateParameterGroup handed out.
                Assert.Same(g, d.ParameterGroups.ByID(g.ID));
                g.Name = "Feeder";
                g.Info = "main line";
                g.Order = 4;
                // Identifier 77 is what the fresh container is searched by below.
                g.Identifier = 77;
                Assert.True(g.Update());

                // A new Device object brings its own ParameterGroups container, which is filled
                // from the database.
                ParameterGroups fresh = new Device(stg, stg.Devices, d.ID).ParameterGroups;
                ParameterGroup read = fresh.ByIdentifier(77);
                Assert.Equal((g.ID, "Feeder", "main line", 4), (read.ID, read.Name, read.Info, read.Order));

                // A parameter is added before the drop so that the count below can show it was
                // removed with its adapter.
                g.Parameters.CreateParameter();
                Assert.True(g.Drop());
                Assert.Null(new Device(stg, stg.Devices, d.ID).ParameterGroups.ByID(g.ID));
                Assert.Equal(0L, Count(stg, "ADAPTER_PARAMETERS where ID_ADAPTER = " + g.ID));
            }
        }

        [Fact]
        public void ParametersAreCreatedUpdatedAndDropped()
        {
            using (var stg = new TestStorage())
            {
                ParameterGroup g = NewDevice(stg, Unique("Dev")).ParameterGroups.CreateParameterGroup();
                Parameter p = g.Parameters.CreateParameter();
                Assert.NotNull(p);
                // A new parameter starts with an empty name.
                Assert.Equal("", p.Name);
                p.Name = "Energy";
                p.ValueType = ParamValueType.Float;
                p.ParamType = ParamType.Integral;
                p.Order = 2;
                p.MulKoeff = 2.5;
                p.OverloadValue = 1000;
                p.Identifier = 42;
                Assert.True(p.Update());

                // Constructing a Parameter from its ID reads its stored row.
                Parameter read = new Parameter(stg, p.ID);
                Assert.Equal(("Energy", ParamValueType.Float, ParamType.Integral, 2, 2.5, 1000.0, 42),
                    (read.Name, read.ValueType, read.ParamType, read.Order, read.MulKoeff, read.OverloadValue, read.Identifier));
                // Refresh rereads the list from the database, so the identifier lookup uses the
                // stored value.
                g.Parameters.Refresh();
                Assert.Equal(p.ID, g.Parameters.ByIdentifier(42).ID);

                Assert.True(p.Drop());
                g.Parameters.Refresh();
                // The group held only this parameter, so after the drop and the reread the list is
                // empty.
                Assert.Equal(0, g.Parameters.Count);
            }
        }

        [Fact]
        public void MeasuresAreCreatedUpdatedMadeDefaultAndDropped()
        {
            using (var stg = new TestStorage())
            {
                Parameter p = NewDevice(stg, Unique("Dev")).ParameterGroups.CreateParameterGroup().Parameters.CreateParameter();
                Measure m = p.Measures.CreateMeasure();
                Assert.NotNull(m);
                m.Name = "kWh";
                m.Koeff = 1000;
                m.IsMultiplier = false;
                Assert.True(m.Update());
                // IsDefault is set without calling Update, and the flag is checked only through
                // the parameter's own container.
                m.IsDefault = true;
                Assert.True(p.Measures.ByID(m.ID).IsDefault);

                // GetMeasures reads the parameter's measures anew from the storage.
                Measures read = stg.GetMeasures(p.ID);
                Measure rm = read.ByID(m.ID);
                Assert.Equal(("kWh", 1000.0, false), (rm.Name, rm.Koeff, rm.IsMultiplier));

                // CreateMeasureByID with an existing ID loads that measure rather than adding a
                // new one.
                Measure byId = p.Measures.CreateMeasureByID(m.ID);
                Assert.Equal("kWh", byId.Name);

                Assert.True(m.Drop());
                Assert.Null(stg.GetMeasures(p.ID).ByID(m.ID));
            }
        }

        [Fact]
        public void JobsAndActionsAreStored()
        {
            using (var stg = new TestStorage())
            {
                Job j = stg.Jobs.CreateJob();
                Assert.NotNull(j);
                // The start time is fixed. OffsetTime and MaxExecuteTime are one and two hours
                // later, at 07:30 and 08:30, and all three must read back equal.
                var start = new DateTime(2024, 3, 1, 6, 30, 0);
                j.Name = "Poll";
                j.IsEnabled = true;
                j.StartMode = JobStartMode.Weekly;
                j.StartTime = start;
                j.OffsetTime = start.AddHours(1);
                j.MaxExecuteTime = start.AddHours(2);
                j.Options = "opt=1";
                Assert.True(j.Update());
                Job read = new Jobs(stg).ByID(j.ID);
                Assert.Equal(("Poll", true, JobStartMode.Weekly, start, start.AddHours(1), start.AddHours(2), "opt=1"),
                    (read.Name, read.IsEnabled, read.StartMode, read.StartTime, read.OffsetTime, read.MaxExecuteTime, read.Options));

                JobAction a1 = j.Actions.CreateAction();
                JobAction a2 = j.Actions.CreateAction();
                // Each new action takes the next Order value after the previous one.
                Assert.Equal(a1.Order + 1, a2.Order);
                a1.Name = "Read";
                a1.ActionData = "payload";
                a1.IsEnabled = true;
                a1.ActionID = 5;
                Assert.True(a1.Update());
                // A new Job object reads its actions from the database.
                JobAction ra = new Job(stg, j.ID).Actions.ByID(a1.ID);
                Assert.Equal(("Read", "payload", true, 5), (ra.Name, ra.ActionData, ra.IsEnabled, ra.ActionID));
                Assert.True(a2.Drop());
                Assert.Equal(1, new Job(stg, j.ID).Actions.Count);

                // Job and action IDs above 32767 are read back whole.
                int jobID = 40000 + new Random().Next(30000);
                Assert.Equal(ReplSupportResult.OK, stg.CreateJobWithID(jobID, "Copied", false, 2, start, start, start, "o"));
                Assert.Equal("Copied", new Jobs(stg).ByID(jobID).Name);
                // The action ID is jobID + 1 and it is placed under the job just created with that
                // explicit ID.
                Assert.Equal(ReplSupportResult.OK, stg.CreateActionWithID(jobID + 1, jobID, -1, "Act", 3, true, "d", -1));
                Assert.Equal("Act", new Job(stg, jobID).Actions.ByID(jobID + 1).Name);
                // Parent job -5 does not exist, so the call reports Object_or_Parent_not_Exists
                // instead of inserting.
                Assert.Equal(ReplSupportResult.Object_or_Parent_not_Exists, stg.CreateActionWithID(jobID + 2, -5, -1, "Act", 3, true, "d", -1));
                Assert.True(j.Drop());
                // Dropping the job also removes its remaining action rows.
                Assert.Equal(0L, Count(stg, "ACTIONS where ID_JOB = " + j.ID));
            }
        }

        /// <summary>
        /// GroupID -1 marks a group that is not yet stored; SetGroupInfo writes the new ID back
        /// through ref. DeviceID -1 means the group has no device.
        /// </summary>
        static TGrInfo Group(int AOwner, string AName, int ADevice = -1) =>
            new TGrInfo { GroupID = -1, OwnerID = AOwner, Name = AName, GroupType = 1, Order = 0, DeviceID = ADevice, Options = "o", Description = "d" };

        [Fact]
        public void GroupTreeIsStoredReadCopiedAndDropped()
        {
            using (var stg = new TestStorage())
            {
                int dev1 = NewDevice(stg, Unique("Dev")).ID, dev2 = NewDevice(stg, Unique("Dev")).ID;
                TGrInfo root = Group(-1, "Root");
                // SetGroupInfo returns 1, and root.GroupID now holds the stored ID that the
                // children use as their owner.
                Assert.Equal(1, stg.SetGroupInfo(ref root));
                TGrInfo sub = Group(root.GroupID, "Sub");
                stg.SetGroupInfo(ref sub);
                TGrInfo leaf1 = Group(sub.GroupID, "Meter", dev1);
                stg.SetGroupInfo(ref leaf1);
                TGrInfo leaf2 = Group(root.GroupID, "Meter2", dev2);
                stg.SetGroupInfo(ref leaf2);
                sub.Name = "Renamed";
                sub.Order = 3;
                // Because sub already has a stored GroupID, this call updates the row instead of
                // inserting one.
                Assert.Equal(1, stg.SetGroupInfo(ref sub));

                Assert.Equal(1, stg.GetGroupInfo(sub.GroupID, out TGrInfo read));
                Assert.Equal((root.GroupID, "Renamed", 3, -1, "o", "d"), (read.OwnerID, read.Name, read.Order, read.DeviceID, read.Options, read.Description));
                // An ID with no row gives 0.
                Assert.Equal(0, stg.GetGroupInfo(-77, out _));

                // Only the direct children count, which are sub and leaf2; leaf1 sits under sub.
                Assert.Equal(2, stg.GetGroupItemsCount(root.GroupID));
                // Each item is laid out as an int32 ID, an int32 owner, a char-count-prefixed
                // UTF-16 name, two further int32 values, an int32 device, and then length-prefixed
                // options and description. For example, "Meter2" is a count of 6 followed by 12
                // bytes.
                Assert.Equal(2, stg.GetGroupItems(root.GroupID, out byte[] items));
                var r = new BinaryReader(new MemoryStream(items), Encoding.Unicode);
                var names = new List<string>();
                for (int i = 0; i < 2; i++)
                {
                    int id = r.ReadInt32();
                    Assert.Equal(root.GroupID, r.ReadInt32());
                    string name = new string(r.ReadChars(r.ReadInt32()));
                    names.Add(name);
                    r.ReadInt32(); r.ReadInt32();
                    int device = r.ReadInt32();
                    // sub has no device, so it holds -1; leaf2 carries dev2.
                    Assert.Equal(name == "Meter2" ? dev2 : -1, device);
                    Assert.Equal("o", new string(r.ReadChars(r.ReadInt32())));
                    Assert.Equal("d", new string(r.ReadChars(r.ReadInt32())));
                }
                Assert.Contains("Renamed", names);
                // The reader must end exactly at the array's length, with no bytes left over after
                // the two items.
                Assert.Equal(items.Length, r.BaseStream.Position);

                // The device list covers the whole subtree: dev1 comes in through sub and dev2
                // directly. The sorted comparison relies on dev1 having the smaller ID.
                Assert.Equal(2, stg.GetGroupDevices(root.GroupID, out int[] devices));
                Assert.Equal(new[] { dev1, dev2 }, new SortedSet<int>(devices));

                // Copies sub and its child leaf1 under leaf2 and returns the new group's ID.
                int copy = stg.CopyGroup(sub.GroupID, leaf2.GroupID);
                Assert.True(copy > 0);
                stg.GetGroupInfo(copy, out TGrInfo copied);
                Assert.Equal(("Renamed", leaf2.GroupID), (copied.Name, copied.OwnerID));
                // The copy has one item, its own copy of leaf1.
                Assert.Equal(1, stg.GetGroupItemsCount(copy));

                // Dropping the root returns 1.
                Assert.Equal(1, stg.DropGroup(root.GroupID));
                Assert.Equal(0, stg.GetGroupInfo(root.GroupID, out _));
                // The whole subtree goes with it, the copy under leaf2 included.
                Assert.Equal(0, stg.GetGroupInfo(copy, out _));
                Assert.Equal(0, stg.GetGroupDevices(root.GroupID, out _));
            }
        }

        /// <summary>
        /// Takes a snapshot of the sessions since ASince and searches it linearly for the ID,
        /// returning null when the session is not in it.
        /// </summary>
        static LogSession FindSession(TestStorage AStg, DateTime ASince, int AID)
        {
            LogSessions snap = AStg.MakeSnapShot(ASince);
            for (int i = 0; i < snap.Count; i++)
                if (snap.ByIndex(i).ID == AID) return snap.ByIndex(i);
            return null;
        }

        [Fact]
        public void LogSessionsAndMessagesAreKept()
        {
            // One minute back is early enough to take in the session that this test opens.
            DateTime since = DateTime.Now.AddMinutes(-1);
            // These values are declared outside the first using so that the second connection can
            // check them after the first one has logged off.
            int session, device;
            string deviceName;
            using (var stg = new TestStorage())
            {
                session = stg.SessionID;
                Device d = NewDevice(stg, Unique("Dev"));
                device = d.ID;
                deviceName = d.Name;
                Assert.True(stg.Log.CreateLogMessage("Started", "", DateTime.Now));
                // This message is tagged with the device and stamped one second later, so it lands
                // at index 1 after the storage's own message.
                Assert.True(d.Log.CreateLogMessage("Polled", "", DateTime.Now.AddSeconds(1)));
                LogSession s = FindSession(stg, since, session);
                // "admin" is TestStorage's default login, and the machine name and "tests" are the
                // values it passes when starting the session.
                Assert.Equal(("admin", Environment.MachineName, "tests", true, false), (s.UserLogin, s.StationName, s.ProgTitle, s.Active, s.IsSessionFinished));
                Assert.Equal(2, s.Messages.Count);
                LogMessage m = s.Messages.ByIndex(1);
                Assert.Equal(("Polled", device), (m.Message, m.ID_Device));
                // A message written through the storage's own log has ID_Device -1.
                Assert.Equal(-1, s.Messages.ByIndex(0).ID_Device);
                // The check uses at least two, because other sessions in the same time window may
                // add records.
                Assert.True(stg.Log.LogRecords(since).Count >= 2);
                // A session counts as finished when its finish time lies after its start.
                System.Threading.Thread.Sleep(1100);
            }
            // The first connection has been disposed by now, which called LogOFF and closed its
            // session.
            using (var stg = new TestStorage())
            {
                LogSession s = FindSession(stg, since, session);
                Assert.True(s.IsSessionFinished);
                Assert.False(s.Active);
                // The device's name, also before the device list is read; '' for the storage's own messages.
                Assert.Equal((deviceName, ""), (s.Messages.ByIndex(1).DeviceName, s.Messages.ByIndex(0).DeviceName));

                // ClearLog removes only the given device's messages.
                Assert.True(stg.ClearLog(device, since, DateTime.Now.AddMinutes(1)));
                Assert.Equal("Started", new LogSession(stg, session).Messages.ByIndex(0).Message);
                // Only the storage's own "Started" message is left in the session.
                Assert.Equal(1, new LogSession(stg, session).Messages.Count);
                LogSessions snap = stg.MakeSnapShot(since);
                int index = 0;
                while (snap.ByIndex(index).ID != session) index++;
                // DeleteSession takes a position in the snapshot, not a session ID, which is why
                // the loop above finds the index first.
                snap.DeleteSession(index);
                Assert.True(new LogSession(stg, session).IsDeleted);
                // Deleting the session also removes its log rows.
                Assert.Equal(0L, Count(stg, "LOG where ID_SESSION = " + session));
                // DropLog removes the finished sessions and keeps the active ones.
                Assert.True(stg.DropLog());
                LogSessions left = stg.MakeSnapShot(since);
                // stg's own session is still open, so DropLog keeps it.
                Assert.NotNull(FindSession(stg, since, stg.SessionID));
                for (int i = 0; i < left.Count; i++)
                    Assert.True(left.ByIndex(i).Active);
                // A negative device clears the messages stored without a device.
                Assert.True(stg.Log.CreateLogMessage("Own", "", DateTime.Now));
                Assert.True(stg.ClearLog(-1, since, DateTime.Now.AddMinutes(1)));
                // No log rows are expected for the current session after the clear.
                Assert.Equal(0L, Count(stg, "LOG where ID_SESSION = " + stg.SessionID));
            }
        }

        [Fact]
        public void RefreshKeepsContainersAndLogOffCloses()
        {
            // This storage is not in a using block; LogOFF is called explicitly at the end of the
            // test.
            var stg = new TestStorage();
            Devices devices = stg.Devices;
            int before = devices.Count;
            // A second connection adds a device that stg's cached list has not read yet.
            new TestStorage().Devices.CreateDevice().Update();
            // Refresh rereads into the existing Devices container, so the reference held earlier
            // sees the new count.
            Assert.True(stg.Refresh());
            Assert.Same(devices, stg.Devices);
            Assert.Equal(before + 1, devices.Count);
            Assert.True(stg.Connected);
            // After LogOFF the storage reports that it is no longer connected.
            Assert.True(stg.LogOFF());
            Assert.False(stg.Connected);
        }
    }
}
