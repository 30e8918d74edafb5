/*
 * Exercises the record side of the driver through TestStorage. Each test builds an adapter with
 * NewAdapter, writes records and values through GroupDatabase, DatabaseRecord or the queue behind
 * AddRecord, then reads them back, often through a fresh ParameterGroup so that only what reached
 * the database counts. GetDatabase(0) holds archive records, while GetDatabase(1) keeps a single
 * current record whose time moves forward. Reports come from GetVarValues, sliced into steps given
 * in days, and the viewer query comes from RequestRecords. LogOFF is the point by which queued
 * records must be stored, and a logged-off storage gives RequestRecords empty lists.
 */
using System;
using System.Collections.Generic;
using MSSQLDrvDotNet;
using Xunit;

namespace MSSQLDrvDotNet.Tests
{
    /// <summary>
    /// Records and values: the archive and current databases of an adapter, the trial limit, the
    /// background writer, reports and the viewer query.
    /// </summary>
    public class RecordTests
    {
        /// <summary>An adapter with parameters of the given types, made through the driver's own objects.</summary>
        internal static ParameterGroup NewAdapter(TestStorage AStg, params ParamType[] ATypes)
        {
            // Each Update must return true. Parameters get Order i, Identifier i+1 and a factor of
            // 1, so ByIndex(i) later matches the creation order.
            Device d = AStg.Devices.CreateDevice();
            d.Name = "Meter";
            d.DeviceType = "Counter";
            Assert.True(d.Update());
            ParameterGroup g = d.ParameterGroups.CreateParameterGroup();
            for (int i = 0; i < ATypes.Length; i++)
            {
                Parameter p = g.Parameters.CreateParameter();
                p.Name = "P" + i;
                p.Order = i;
                p.ParamType = ATypes[i];
                p.MulKoeff = 1;
                p.Identifier = i + 1;
                Assert.True(p.Update());
            }
            // Refresh reloads the parameter list so that ByIndex sees the parameters just written.
            g.Parameters.Refresh();
            return g;
        }

        static readonly DateTime T0 = new DateTime(2024, 1, 10);

        [Fact]
        public void ArchiveRecordsAreWalkedAndEdited()
        {
            using (var stg = new TestStorage())
            {
                ParameterGroup g = NewAdapter(stg, ParamType.Current, ParamType.Current);
                int p0 = g.Parameters.ByIndex(0).ID, p1 = g.Parameters.ByIndex(1).ID;
                GroupDatabase db = g.GetDatabase(0);
                // CreateRecord takes a time and a status; CreateRecord2 also sets the record ID,
                // here 7.
                DatabaseRecord r1 = db.CreateRecord(T0, 0);
                DatabaseRecord r2 = db.CreateRecord(T0.AddHours(1), 1);
                DatabaseRecord r3 = db.CreateRecord2(T0.AddHours(2), 2, 7);
                Assert.Equal(7, r3.RecordID);
                Assert.Equal(3, db.RecordCount);

                Assert.Equal(r1.ID, db.GetFirstRecord().ID);
                Assert.Equal(r3.ID, db.GetLastRecord().ID);
                Assert.Equal(r2.ID, db.GetNextRecord(r1).ID);
                Assert.Equal(r1.ID, db.GetPrevRecord(r2).ID);
                // With true, only a record at exactly that time is found, so T0+30min gives null;
                // with false, the same time yields r2 at T0+1h.
                Assert.Equal(r2.ID, db.GetRecordByDate(T0.AddHours(1), true).ID);
                Assert.Null(db.GetRecordByDate(T0.AddMinutes(30), true));
                Assert.Equal(r2.ID, db.GetRecordByDate(T0.AddMinutes(30), false).ID);

                // The arguments are the parameter ID, the value and the measure value; an ID that
                // is not in the adapter, such as -9, returns false.
                Assert.True(r1.ParamValues.SetParamValue(p0, 0.5, 5));
                Assert.True(r2.ParamValues.SetParamValue(p0, 1.5, 15));
                Assert.True(r2.ParamValues.SetParamValue(p1, 2.5, 25));
                Assert.True(r3.ParamValues.SetParamValue(p0, 1.5, 15));
                Assert.False(r2.ParamValues.SetParamValue(-9, 1, 1));
                DatabaseValues vals = db.GetRecordByDate(T0.AddHours(1), true).ParamValues;
                vals.Refresh();
                Assert.Equal((2.5, 25.0, true), (vals.ByID(p1).Value, vals.ByID(p1).MeasureValue, vals.ByID(p1).Exists));
                Assert.Equal(p0, vals.ByIndex(0).ID);
                Assert.False(vals.ByID(-9).Exists);
                // Both r2 and r3 hold 15 as the measure value of p0, and the later record, r3, is
                // returned; with 5 as the first argument nothing matches.
                Assert.Equal(r3.ID, db.GetLastRecordByParamValue(0, 15).ID);
                Assert.Null(db.GetLastRecordByParamValue(5, 15));

                r2.DateTime = T0.AddHours(5);
                r2.Status = 9;
                r2.RecordID = 3;
                // The setters write through: a new ParameterGroup over the same ID reads the
                // changed time, status and record ID, and r2, now at T0+5h, is the last record.
                DatabaseRecord again = new ParameterGroup(stg, -1, g.ID).GetDatabase(0).GetLastRecord();
                Assert.Equal((r2.ID, T0.AddHours(5), 9, 3), (again.ID, again.DateTime, again.Status, again.RecordID));

                Assert.True(r1.Drop());
                Assert.Equal(2, db.RecordCount);
                // With r1 gone, r3 sits at T0+2h and r2 at T0+5h; the limit T0+3h, passed as an
                // OLE date, leaves one of them, and a limit of 0 leaves none.
                g.DropRecords(T0.AddHours(3).ToOADate(), 0);
                Assert.Equal(1, db.RecordCount);
                g.DropRecords(0, 0);
                Assert.Equal(0, db.RecordCount);
                Assert.Null(db.GetFirstRecord());
                // The dropped records' values go with them.
                Assert.Equal(0L, Convert.ToInt64(stg.Scalar("select count(*) from DATA where ID_PARAMETER in (" + p0 + ", " + p1 + ")")));
            }
        }

        [Fact]
        public void CurrentValuesAreWrittenAndRead()
        {
            using (var stg = new TestStorage())
            {
                ParameterGroup g = NewAdapter(stg, ParamType.Current);
                int p0 = g.Parameters.ByIndex(0).ID;
                GroupDatabase cur = g.GetDatabase(1);
                DatabaseRecord r = cur.CreateRecord(T0, 0);
                Assert.NotNull(r);
                Assert.True(r.ParamValues.SetParamValue(p0, 4, 40));
                // The current database keeps one record: the second CreateRecord moves its time to
                // T0+1h, the count stays 1, and the values 4 and 40 written before remain.
                cur.CreateRecord(T0.AddHours(1), 0);
                DatabaseRecord read = new ParameterGroup(stg, -1, g.ID).GetDatabase(1).GetLastRecord();
                Assert.Equal(T0.AddHours(1), read.DateTime);
                Assert.Equal((4.0, 40.0), (read.ParamValues.ByID(p0).Value, read.ParamValues.ByID(p0).MeasureValue));
                Assert.Equal(1, cur.RecordCount);
            }
        }

        [Fact]
        public void WithoutLicenceAnAdapterTakesAtMost48Records()
        {
            using (var stg = new TestStorage())
            {
                ParameterGroup g = NewAdapter(stg, ParamType.Current);
                // The demo key allows no device of any registered type.
                Assert.False(stg.FWorkable);
                GroupDatabase db = g.GetDatabase(0);
                // Without a licence, the 48th record is the last one accepted, and the 49th
                // CreateRecord returns null.
                for (int i = 0; i < 48; i++)
                    Assert.NotNull(db.CreateRecord(T0.AddMinutes(i), 0));
                Assert.Null(db.CreateRecord(T0.AddDays(1), 0));
                // The queue also refuses this record: nothing is pending, and after LogOFF a fresh
                // storage counts exactly the 48 rows.
                g.AddRecord(new object[] { T0.AddDays(2), 1, 0, null, 0, new object[] { 5.0 }, 0 });
                Assert.Equal(0, stg.PendingItems);
                stg.LogOFF();
                Assert.Equal(48L, Convert.ToInt64(new TestStorage().Scalar("select count(*) from RECORDS where ID_ADAPTER = " + g.ID)));
            }
        }

        [Fact]
        public void BackgroundWriterStoresQueuedRecordsBeforeLogOff()
        {
            // There is no using block here; LogOFF below closes the storage with nothing left
            // pending, and the values are read back through a second storage.
            var stg = new TestStorage();
            ParameterGroup g = NewAdapter(stg, ParamType.Current, ParamType.Current);
            Parameter scaled = g.Parameters.ByIndex(1);
            // With a factor of 2, the measure value is twice the value: 2 is stored as 2 and 4,
            // and in the current record 3 is stored as 3 and 6.
            scaled.MulKoeff = 2;
            scaled.Update();
            // The parameters with identifiers 1001 and 1002 take the second and fifth elements of
            // an AddRecord array, which are 17 and 3 below.
            Parameter user = g.Parameters.CreateParameter();
            user.Identifier = 1001;
            user.Order = 5;
            user.Update();
            Parameter state = g.Parameters.CreateParameter();
            state.Identifier = 1002;
            state.Order = 6;
            state.Update();
            g.Parameters.Refresh();

            // The array holds the time, the value for identifier 1001, the database (0 archive, 1
            // current), a null, the value for identifier 1002, the values in parameter order, the
            // status and, optionally, the record ID.
            g.AddRecord(new object[] { T0, 17, 0, null, 3, new object[] { 1.5, 2 }, 4 });
            // The time may also come as an OLE date. A null value stores nothing, so Exists is
            // false, and the eighth element, 9, becomes the record ID.
            g.AddRecord(new object[] { T0.AddHours(1).ToOADate(), 17, 0, null, 3, new object[] { 2.5, null }, 4, 9 });
            g.AddRecord(new object[] { T0.AddHours(2), 17, 1, null, 8, new object[] { 7.0, 1 }, 0 });
            // Both current records replace the same one, so only the values 8 and 3 at T0+3h are
            // read back.
            g.AddRecord(new object[] { T0.AddHours(3), 17, 1, null, 8, new object[] { 8.0, 3 }, 0 });
            stg.LogOFF();
            Assert.Equal(0, stg.PendingItems);

            using (var check = new TestStorage())
            {
                var p = new ParameterGroup(check, -1, g.ID);
                DatabaseRecord first = p.GetDatabase(0).GetFirstRecord();
                Assert.Equal((T0, 4, 0), (first.DateTime, first.Status, first.RecordID));
                DatabaseValues v = first.ParamValues;
                Assert.Equal((1.5, 1.5), (v.ByIndex(0).Value, v.ByIndex(0).MeasureValue));
                Assert.Equal((2.0, 4.0), (v.ByIndex(1).Value, v.ByIndex(1).MeasureValue));
                Assert.Equal((17.0, 3.0), (v.ByID(user.ID).Value, v.ByID(state.ID).Value));
                DatabaseRecord second = p.GetDatabase(0).GetNextRecord(first);
                Assert.Equal((T0.AddHours(1), 9), (second.DateTime, second.RecordID));
                Assert.False(second.ParamValues.ByIndex(1).Exists);

                DatabaseRecord cur = p.GetDatabase(1).GetLastRecord();
                Assert.Equal(T0.AddHours(3), cur.DateTime);
                Assert.Equal((8.0, 3.0, 6.0), (cur.ParamValues.ByIndex(0).Value, cur.ParamValues.ByIndex(1).Value, cur.ParamValues.ByIndex(1).MeasureValue));
            }
        }

        /// <summary>
        /// Reads ACount intervals of one report parameter, turning each value whose IsNull is not 0
        /// into null.
        /// </summary>
        static double?[] Series(ReportValues AReport, int AParam, int ACount)
        {
            var res = new double?[ACount];
            ReportParam p = AReport.get_ParamVals(AParam);
            for (int i = 0; i < ACount; i++)
                res[i] = p.get_Values(i).IsNull == 0 ? p.get_Values(i).Value : (double?)null;
            return res;
        }

        [Fact]
        public void ReportsBuildSeriesOverWholeDays()
        {
            using (var stg = new TestStorage())
            {
                // The second parameter is a counter that wraps at 100, which the Delta report
                // relies on.
                ParameterGroup g = NewAdapter(stg, ParamType.Current, ParamType.Integral);
                Parameter counter = g.Parameters.ByIndex(1);
                counter.OverloadValue = 100;
                Assert.True(counter.Update());
                int p0 = g.Parameters.ByIndex(0).ID, p1 = counter.ID;
                GroupDatabase db = g.GetDatabase(0);
                // (time, status, value of p0, value of the counter p1)
                var rows = new[] { (T0, 0, 5.0, 90.0), (T0.AddHours(12), 0, 3.0, 93.0), (T0.AddDays(1), 0, 2.0, 95.0),
                    (T0.AddDays(2), 0, 4.0, 5.0), (T0.AddDays(3), 2, 1.0, 20.0) };
                foreach (var r in rows)
                {
                    DatabaseRecord rec = db.CreateRecord(r.Item1, r.Item2);
                    rec.ParamValues.SetParamValue(p0, r.Item3, r.Item3);
                    rec.ParamValues.SetParamValue(p1, r.Item4, r.Item4);
                }
                var ids = new List<int> { p0, p1 };
                // A step of 1 is one day, so T0 to T0+3d gives three intervals for the two
                // parameters in ids.
                ReportValues Report(RptVarType AType) => stg.GetVarValues(0, g.ID, ids, AType, T0, T0.AddDays(3), 1);

                ReportValues value = Report(RptVarType.Value);
                Assert.Equal((3, 2), (value.IntervalCount, value.ParamCount));
                Assert.Equal((T0.AddDays(1), T0.AddDays(2)), (value.get_Intervals(1).Start, value.get_Intervals(1).Finish));
                Assert.Equal(p1, value.get_ParamVals(1).ParamID);
                // Interval i takes the last record in (start of i, end of i].
                Assert.Equal(new double?[] { 2, 4, 1 }, Series(value, 0, 3));
                // ValueAtBegin takes the last record up to the start of the interval.
                Assert.Equal(new double?[] { 5, 2, 4 }, Series(Report(RptVarType.ValueAtBegin), 0, 3));
                // Delta: the counter wraps at its overload value; a record flagged with bit 2 voids its interval.
                ReportValues delta = Report(RptVarType.Delta);
                Assert.Equal(3, delta.IntervalCount);
                // For the counter, 90 to 95 gives 5; 95 to 5 wraps at 100, giving 5 + 100 - 95 =
                // 10; the third interval ends on a status-2 record and is null. For p0, the plain
                // differences are 2 - 5 = -3 and 4 - 2 = 2.
                Assert.Equal(new double?[] { 5, 10, null }, Series(delta, 1, 3));
                Assert.Equal(new double?[] { -3, 2, null }, Series(delta, 0, 3));
                // ValuesSum accumulates the interval values.
                Assert.Equal(new double?[] { 2, 6, 7 }, Series(Report(RptVarType.ValuesSum), 0, 3));
                Assert.Equal(new double?[] { 2, 4, 1 }, Series(Report(RptVarType.OR), 0, 3));
                // Average: the mean of what falls in each interval, each value in its own interval only.
                Assert.Equal(new double?[] { 2, 4, 1 }, Series(Report(RptVarType.Average), 0, 3));

                // A record added to a query takes values for each of its parameters.
                var query = new ReportQueryHelper(stg, 0, g.ID, 0, T0, T0.AddDays(3), 1, ids);
                // AddRecord returns the index of the new record. SetParamValue then takes the
                // parameter's position in ids, so 1 is the counter, and parameter 0, left unset,
                // reads as null.
                int added = query.AddRecord(T0, 0);
                query.SetParamValue(1, added, new ParamEnhValue { Value = 7, IsNull = 0 });
                Assert.Equal((7.0, (short)1), (query.GetParamValue(1, added).Value, query.GetParamValue(0, added).IsNull));

                ReportValues none = stg.GetVarValues(0, g.ID, ids, RptVarType.Value, T0.AddDays(10), T0.AddDays(12), 1);
                // No record lies in that window, so both daily intervals read null.
                Assert.Equal(new double?[] { null, null }, Series(none, 0, 2));

                // A kind with no case and a missing parameter list give an empty report.
                ReportValues derivative = Report(RptVarType.Derivative);
                Assert.Equal((0, 0), (derivative.IntervalCount, derivative.ParamCount));
                Assert.Equal(0, stg.GetVarValues(0, g.ID, null, RptVarType.Value, T0, T0.AddDays(3), 1).IntervalCount);

                // Hourly steps: four whole hours give four intervals of every kind, each value in its own.
                ParameterGroup hg = NewAdapter(stg, ParamType.Current);
                int ph = hg.Parameters.ByIndex(0).ID;
                for (int i = 1; i <= 4; i++)
                    hg.GetDatabase(0).CreateRecord(T0.AddHours(i), 0).ParamValues.SetParamValue(ph, i, i);
                // A step of 1/24 day is one hour. Records at T0+1h to T0+4h each end one interval,
                // so ValuesSum gives 1, 3, 6 and 10.
                ReportValues Hourly(RptVarType AType) => stg.GetVarValues(0, hg.ID, new List<int> { ph }, AType, T0, T0.AddHours(4), 1 / 24.0);
                foreach (RptVarType t in new[] { RptVarType.Value, RptVarType.ValueAtBegin, RptVarType.Delta, RptVarType.Average, RptVarType.OR, RptVarType.ValuesSum })
                    Assert.Equal(4, Hourly(t).IntervalCount);
                Assert.Equal(new double?[] { 1, 2, 3, 4 }, Series(Hourly(RptVarType.Value), 0, 4));
                Assert.Equal(new double?[] { 1, 3, 6, 10 }, Series(Hourly(RptVarType.ValuesSum), 0, 4));
                Assert.Equal(new double?[] { 1, 2, 3, 4 }, Series(Hourly(RptVarType.OR), 0, 4));
                Assert.Equal(new double?[] { 1, 2, 3, 4 }, Series(Hourly(RptVarType.Average), 0, 4));
            }
        }

        [Fact]
        public void ViewerGivesHeadersAndValuesPerRecord()
        {
            using (var stg = new TestStorage())
            {
                ParameterGroup g = NewAdapter(stg, ParamType.Current, ParamType.Current);
                int p0 = g.Parameters.ByIndex(0).ID, p1 = g.Parameters.ByIndex(1).ID;
                GroupDatabase db = g.GetDatabase(0);
                db.CreateRecord(T0, 1).ParamValues.SetParamValue(p0, 1, 1);
                DatabaseRecord r2 = db.CreateRecord2(T0.AddHours(1), 2, 5);
                r2.ParamValues.SetParamValue(p1, 2, 2);
                db.CreateRecord(T0.AddDays(3), 0);

                // The list holds p0, p1 and 0. The record at T0+3d lies outside the day, so two
                // headers come back, with values only for the two parameters and no entry for 0.
                TViewerQueryResult_2 res = stg.RequestRecords(0, g.ID, 0, new List<int> { p0, p1, 0 }, T0, T0.AddDays(1));
                Assert.Equal(2, res.RecHeaders.Count);
                Assert.Equal((r2.ID, T0.AddHours(1), 2, 5), (res.RecHeaders[1].ID, res.RecHeaders[1].RecTime, res.RecHeaders[1].Status, res.RecHeaders[1].RecIndex));
                Assert.Equal(2, res.Values.Count);
                Assert.Equal(p1, res.Values[1].ID_Param);
                // Values is indexed by parameter, then by record: p0 has a value in the first
                // record only, and p1 in the second only.
                Assert.Equal((short)0, res.Values[0].Values[0].IsNull);
                Assert.Equal(1.0, res.Values[0].Values[0].Value);
                Assert.Equal((short)1, res.Values[0].Values[1].IsNull);
                Assert.Equal((short)1, res.Values[1].Values[0].IsNull);
                Assert.Equal(2.0, res.Values[1].Values[1].Value);

                // A storage after LogOFF answers with empty lists rather than failing.
                var closed = new TestStorage();
                closed.LogOFF();
                TViewerQueryResult_2 empty = closed.RequestRecords(0, g.ID, 0, new List<int> { 0 }, T0, T0.AddDays(1));
                Assert.Empty(empty.RecHeaders);
                Assert.Empty(empty.Values);
            }
        }
    }
}
