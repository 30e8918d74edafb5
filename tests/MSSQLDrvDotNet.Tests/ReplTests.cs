/*
 * Calls the replication interface of TestStorage directly and checks each result code along with
 * what the enumeration and read calls return. One test builds a device, two adapters, parameters
 * and measures, some with IDs chosen by the caller, and reads them back. The other copies records
 * into the archive and current databases of an adapter made by RecordTests.NewAdapter, writes
 * values with and without overwriting, and reads both back. Calls answer OK on success, Failed for
 * an unknown adapter ID while connected, and ConnectionLost once LogOFF has run.
 */
using System;
using System.Collections.Generic;
using MSSQLDrvDotNet;
using Xunit;

namespace MSSQLDrvDotNet.Tests
{
    /// <summary>
    /// The replication calls: structure created and enumerated, records and values copied in and
    /// read back, and the result codes.
    /// </summary>
    public class ReplTests
    {
        static readonly DateTime T0 = new DateTime(2024, 2, 1);

        [Fact]
        public void StructureIsReplicatedAndEnumerated()
        {
            using (var stg = new TestStorage())
            {
                // The new device's ID comes back through the out parameter and is used to find the
                // device in each enumeration.
                Assert.Equal(ReplSupportResult.OK, stg.CreateDevice("Repl", 3, "Counter", HostInstall.CounterCLSID, "desc", "data", out int dev));
                Assert.Equal(ReplSupportResult.OK, stg.EnumDevices_Unbuffered(out List<TDB_DeviceRec> devs));
                Assert.Equal(("Repl", "Counter"), (devs.Find(d => d.ID == dev).Name, devs.Find(d => d.ID == dev).DevTypeName));
                Assert.Equal(ReplSupportResult.OK, stg.EnumDevicesFull_Unbuffered(out List<TDB_DeviceFullRec> full));
                Assert.Equal("desc", full.Find(d => d.ID == dev).DevDesc);
                Assert.Equal(ReplSupportResult.OK, stg.GetDeviceData(dev, out List<TDB_DeviceFullRec> one));
                // GetDeviceData returns a list; for one device ID, its first entry carries the
                // data string and the CLSID given at creation.
                Assert.Equal(("data", HostInstall.CounterCLSID), (one[0].DevData, one[0].DevCLSID));

                Assert.Equal(ReplSupportResult.OK, stg.CreateAdapter(dev, "A1", "first", 0, 11, 1, "T", out int a1));
                // CreateAdapterWithID uses the caller's ID, here a random value from 20000 to
                // 29999, and the enumeration below must report exactly that ID.
                int a2 = 20000 + new Random().Next(10000);
                Assert.Equal(ReplSupportResult.OK, stg.CreateAdapterWithID(dev, "A2", "second", 1, 12, 1, "T", a2));
                Assert.Equal(ReplSupportResult.OK, stg.EnumAdapters_Unbuffered(dev, out List<TDB_AdapterRec> ads));
                // a1 comes before a2, each with the logical ID it was created with, 11 and 12.
                Assert.Equal(new[] { (a1, 11), (a2, 12) }, ads.ConvertAll(a => (a.ID, a.LogicalID)).ToArray());
                Assert.Equal(ReplSupportResult.OK, stg.EnumAdaptersFull_Unbuffered(dev, out List<TDB_AdapterFullRec> adsFull));
                Assert.Equal(("A2", "second", 1), (adsFull[1].Name, adsFull[1].Desc, adsFull[1].Order));

                var pe = new List<CreateParamEnumerator> {
                    new CreateParamEnumerator { Name = "E", LogicalID = 1, Order = 0, Mul_Koeff = 2, ParamType = ParamType.Integral, ValueType = (int)ParamValueType.Float, MeasureID = -1, OverloadValue = 500 },
                    new CreateParamEnumerator { Name = "U", LogicalID = 2, Order = 1, Mul_Koeff = 1, ParamType = ParamType.Current, ValueType = (int)ParamValueType.Float, MeasureID = -1 } };
                // CreateParams makes one parameter per entry and returns their IDs in list order,
                // so pids[0] is E and pids[1] is U.
                Assert.Equal(ReplSupportResult.OK, stg.CreateParams(dev, a1, pe, out List<int> pids));
                Assert.Equal(2, pids.Count);
                // The random ID lies from 30000 to 39999. The next ID, pw + 1, goes to
                // CreateParametersWithID, and the enumeration shows both parameters with
                // identifiers 5 and 6.
                int pw = 30000 + new Random().Next(10000);
                Assert.Equal(ReplSupportResult.OK, stg.CreateParameterWithID(pw, a2, "W", 2, 1, 5, 0, 1.5, 0, -1));
                var ext = new List<TDB_ParamRecExt> { new TDB_ParamRecExt { ID = pw + 1, Name = "X", Identifier = 6, Order = 1, MulKoeff = 1, MeasureID = -1 } };
                Assert.Equal(ReplSupportResult.OK, stg.CreateParametersWithID(a2, ext, out int[] extIDs));
                Assert.Equal(ReplSupportResult.OK, stg.EnumParams_Unbuffered(dev, a2, out List<TDB_ParamRec> ps));
                Assert.Equal(new[] { (pw, "W", 5), (pw + 1, "X", 6) }, ps.ConvertAll(p => (p.ID, p.Name, p.Identifier)).ToArray());

                // A measure that MeasuresNames knows is found by name and factor; an unknown one is kept as a user measure.
                var me = new List<CreateMeasuresEnumerator> {
                    new CreateMeasuresEnumerator { ParamID = pids[0], Name = "КДж", Koeff = 1000, IsMultiplier = true, IsDefault = true, Identifier = -1 },
                    new CreateMeasuresEnumerator { ParamID = pids[1], Name = "Own unit", Koeff = 3, IsMultiplier = false, IsDefault = true, Identifier = -1 } };
                Assert.Equal(ReplSupportResult.OK, stg.CreateMeasures(me, out List<int> mok));
                // Each entry gets a 1, so both measures were accepted.
                Assert.Equal(new List<int> { 1, 1 }, mok);
                Assert.Equal(ReplSupportResult.OK, stg.EnumParamsFull_Unbuffered(dev, a1, out List<TDB_ParamFullRec> pf));
                Assert.Equal(("E", ParamType.Integral, 2.0, 500.0), (pf[0].Name, pf[0].ParamType, pf[0].MulKoeff, pf[0].OverloadValue));
                TDB_MeasureRec known = pf[0].Measures.Find(m => m.ID == pf[0].MeasureID);
                // The known unit is stored with its name and its factor of 1000, and it stays the
                // default measure of E.
                Assert.Equal(("КДж", 1000.0, true), (known.Name, known.Koeff, known.IsDefault));
                TDB_MeasureRec own = pf[1].Measures.Find(m => m.ID == pf[1].MeasureID);
                Assert.Equal(("Own unit", 3.0, false), (own.Name, own.Koeff, own.IsMultiplier));
                // Per-minute discharge, GJ/h power and calories per cubic metre are found in their
                // groups, as (group + 256 * the unit their factor comes to, unit).
                var units = new List<CreateMeasuresEnumerator>();
                foreach (var u in new[] { ("кг/мин", 60.0), ("л/мин", 60.0), ("ГДж/ч", 1e9 / 3600), ("кал/куб.м", 4.1868) })
                    units.Add(new CreateMeasuresEnumerator { ParamID = pids[1], Name = u.Item1, Koeff = u.Item2, IsMultiplier = true, Identifier = -1 });
                // Each unit is matched to a stored pair, and the query below requires all four
                // pairs to be present.
                Assert.Equal(ReplSupportResult.OK, stg.CreateMeasures(units, out _));
                Assert.Equal(4L, Convert.ToInt64(stg.Scalar("select count(*) from PARAM_MEASURES where (MEASURE_TYPE, MEASURE_NUM) in ((518, 9), (518, 10), (8, 12), (15, 4))")));
            }
        }

        [Fact]
        public void RecordsAndValuesAreReplicated()
        {
            using (var stg = new TestStorage())
            {
                ParameterGroup g = RecordTests.NewAdapter(stg, ParamType.Current);
                int p0 = g.Parameters.ByIndex(0).ID;
                // On input, ID carries the record index: 4 is read back as RecIndex, while the ID
                // that comes out is the one CreateRecords assigned.
                var recs = new List<ReplRecord2> {
                    new ReplRecord2 { RecTime = T0, Status = 1, ID = 0 },
                    new ReplRecord2 { RecTime = T0.AddHours(1), Status = 2, ID = 4 },
                    new ReplRecord2 { RecTime = T0.AddHours(2), Status = 3, ID = 0 } };
                Assert.Equal(ReplSupportResult.OK, stg.CreateRecords(g.ID, 0, recs, out List<int> ids));
                Assert.Equal(3, ids.Count);
                // Copying the third record into the current database yields an ID above
                // 0x40000000.
                Assert.Equal(ReplSupportResult.OK, stg.CreateRecords(g.ID, 1, new List<ReplRecord2> { recs[2] }, out List<int> curIDs));
                Assert.True(curIDs[0] > 0x40000000);

                // Three archive records lie within the day; with 2 as the sixth argument, two come
                // back, the second being the one with index 4.
                Assert.Equal(ReplSupportResult.OK, stg.GetDataRecords(0, g.ID, 0, T0, T0.AddDays(1), 2, out List<ReplRecord2> got));
                Assert.Equal(2, got.Count);
                Assert.Equal((ids[1], T0.AddHours(1), 2, 4), (got[1].ID, got[1].RecTime, got[1].Status, got[1].RecIndex));
                Assert.Equal(ReplSupportResult.OK, stg.GetDataRecords(0, g.ID, 1, T0, T0.AddDays(1), 2, out List<ReplRecord2> gotCur));
                Assert.Equal((curIDs[0], T0.AddHours(2)), (gotCur[0].ID, gotCur[0].RecTime));
                Assert.Equal(ReplSupportResult.OK, stg.GetFirstRecTime(0, g.ID, 0, out DateTime first));
                Assert.Equal(ReplSupportResult.OK, stg.GetLastRecTime(0, g.ID, 0, out DateTime last));
                Assert.Equal((T0, T0.AddHours(2)), (first, last));

                var data = new List<ReplRecordData> { new ReplRecordData { RecID = ids[0], ParamID = p0, Value = 1, MValue = 10 } };
                // With true, the value is written; false leaves the existing 1 and 10 in place,
                // and true again replaces them with 2.
                Assert.Equal(ReplSupportResult.OK, stg.CreateParamData(true, data, out _));
                data[0] = new ReplRecordData { RecID = ids[0], ParamID = p0, Value = 2, MValue = 20 };
                Assert.Equal(ReplSupportResult.OK, stg.CreateParamData(false, data, out _));
                Assert.Equal(ReplSupportResult.OK, stg.GetRecordsValues(new List<int> { ids[0] }, out List<ReplRecordData> vals));
                Assert.Equal((ids[0], p0, 1.0, 10.0), (vals[0].RecID, vals[0].ParamID, vals[0].Value, vals[0].MValue));
                Assert.Equal(ReplSupportResult.OK, stg.CreateParamData(true, data, out _));
                stg.GetRecordsValues(new List<int> { ids[0] }, out vals);
                Assert.Equal(2.0, vals[0].Value);

                var cur = new List<ReplRecordData> { new ReplRecordData { RecID = curIDs[0], ParamID = p0, Value = 7, MValue = 70 } };
                // Values for the current record are written and read by its own ID, the same way
                // as archive values.
                Assert.Equal(ReplSupportResult.OK, stg.CreateParamData(true, cur, out _));
                Assert.Equal(ReplSupportResult.OK, stg.GetRecordsValues(new List<int> { curIDs[0] }, out List<ReplRecordData> curVals));
                Assert.Equal((p0, 7.0, 70.0), (curVals[0].ParamID, curVals[0].Value, curVals[0].MValue));

                // Result codes: a failing call while connected, then a lost connection.
                Assert.Equal(ReplSupportResult.Failed, stg.GetFirstRecTime(0, -5, 0, out _));
                stg.LogOFF();
                // After LogOFF, both a structure call and a record call report ConnectionLost.
                Assert.Equal(ReplSupportResult.ConnectionLost, stg.CreateDevice("Late", 3, "Counter", "", "", "", out _));
                Assert.Equal(ReplSupportResult.ConnectionLost, stg.CreateRecords(g.ID, 0, recs, out _));
            }
        }
    }
}
