/*
 * Writes incoming readings in the background on its own database connection. AddItem turns one
 * reading into a server-specific SQL command in PrepareSQL and queues it, and a dedicated
 * background thread wakes on an auto-reset event and runs every queued command inside one
 * TransactionScope per batch. The queue list is the state shared between callers and the worker,
 * and it is locked for every add, count and removal. Terminate sets a stop flag, wakes the worker
 * and waits for it, so whatever was queued before the flag was read is still executed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using System.Transactions;
using MySql.Data.MySqlClient;
using FirebirdSql.Data.FirebirdClient;
using System.Globalization;

namespace MSSQLDrvDotNet
{
    /// <summary>
    /// Built by the driver for batched writes; constructing it opens a connection and starts the
    /// worker right away.
    /// </summary>
    public class TThread
    {
        List<IDbCommand> FQueue;
        // Список запросов
        // Ссылка на драйвер
        StorageNet FStg;
        // Подключение
        IDbConnection connect;
        // Флаг, указывающий, следует ли завершить обработку
        bool FThreadTerminate;
        // Объект для пробуждения потока в ожидании новых запросов
        EventWaitHandle wakeEvent;

        Thread _curThread;

        public int QueueCount
        {
            get
            {
                return FQueue.Count;
            }
        }

        public TThread(StorageNet AStg)
        {
            FStg = AStg;
            // The writer uses its own connection, created from the driver's server type and
            // connection string, rather than the driver's main connection.
            connect = StorageNet.CreateConnection(FStg.SType, FStg.connStr);
            connect.Open();
            FQueue = new List<IDbCommand>();

            FThreadTerminate = false;
            wakeEvent = new EventWaitHandle(false, EventResetMode.AutoReset);

            _curThread = new Thread(new ThreadStart(this.Execute));
            // A background thread does not keep the process alive if Terminate is never called.
            _curThread.IsBackground = true;
            _curThread.Priority = ThreadPriority.Normal;
            _curThread.Start();
        }
        public void Terminate()
        {
            // The flag is set before the event, so the woken worker sees it: it either leaves its
            // wait loop or returns right after draining the current batch.
            FThreadTerminate = true;
            wakeEvent.Set();
            try {
                // Blocks until the worker exits; if Join throws, the thread is aborted instead.
                _curThread.Join();
            } catch  {
                _curThread.Abort();
            }
        }
        /// <summary>
        /// Builds one command from a reading array. Slot 0 is the time, as a DateTime or an OLE
        /// Automation double; slot 1 is the user ID, slot 2 the method, slot 4 the state, slot 5
        /// the value array, slot 6 the mode and slot 7 an optional record index. It returns null
        /// when no value maps to a parameter or when the server type is not handled.
        /// </summary>
        private IDbCommand PrepareSQL(ParameterGroup AGroup, Array AData)
        {
            object[] curData = (object[])AData;

            DateTime dt;
            if (curData[0] is double)
                dt = DateTime.FromOADate((double)curData[0]);
            else
                dt = (DateTime)curData[0];
            int UserID = (int)curData[1];
            int MethodID = (int)curData[2];
            int State = (int)curData[4];
            object[] Values = (object[])curData[5];
            int Mode = (int)curData[6];
            int Idx = 0;
            // The index is 0 when slot 7 is absent and -1 when slot 7 holds something that is not
            // an int.
            if (curData.GetUpperBound(0) >= 7)
            {
                try
                {
                    Idx = (int)curData[7];
                }
                catch
                {
                    Idx = -1;
                }
            }
            Parameters cParams = AGroup.Parameters;
            List<int> pIDs = new List<int>();
            List<double> ParamValues = new List<double>();
            List<double> MeasureValues = new List<double>();
            // Подготавливаем данные
            Parameter p;
            // Values are matched to group parameters by position, and entries beyond the last
            // parameter are ignored. Null entries and entries that are neither int nor double are
            // skipped.
            for (int j = Values.GetLowerBound(0); j <= Math.Min(Values.GetUpperBound(0), cParams.Count - 1); j++)
            {
                if (Values[j] == null) continue;
                Double d;
                if (Values[j] is int) d = (int)Values[j];
                else if (Values[j] is double) d = (double)Values[j];
                else continue;

                p = cParams.ByIndex(j);
                if (p == null) continue;
                pIDs.Add(p.ID);
                ParamValues.Add(d);
                // The second column is the raw value times the parameter's MulKoeff; for example,
                // 1.5 with a coefficient of 2 is stored as 1.5 and 3.
                MeasureValues.Add(d * p.MulKoeff);
            } // for
            // The parameters with identifiers 1001 and 1002, when the group has them, receive the
            // user ID and the state, stored unscaled in both columns.
            p = cParams.ByIdentifier(1001);
            if (p != null)
            {
                pIDs.Add(p.ID);
                ParamValues.Add(UserID);
                MeasureValues.Add(UserID);
            }
            p = cParams.ByIdentifier(1002);
            if (p != null)
            {
                pIDs.Add(p.ID);
                ParamValues.Add(State);
                MeasureValues.Add(State);
            }
            if (pIDs.Count > 0)
            {
                IDbCommand cmd;
                if (MethodID == 0)
                {
                    // Row template: {0} is the parameter ID, {1} the raw value and {2} the scaled
                    // value, all tied to the record ID a0 returned by Record_Add.
                    String valueS = "(@a0,{0},{1},{2})";
                    string values_prefix = ", ";
                    string AdditionalStart = "";
                    string AdditionalEnd = "";
                    switch (FStg.SType) {
                        case ServerTypes.Oracle:
                            // Oracle: a PL/SQL block that calls Record_Add into a0, then one
                            // INSERT statement per value, closed by END.
                            cmd = FStg.NewCommand(string.Format("declare a0 NUMBER; begin "
                                + "Record_Add({0},:rdt,{1},{2},a0); ", AGroup.ID, Mode, Idx), CommandType.Text);
                            cmd.Parameters.Add(
                                FStg.NewParameter("rdt", DbType.DateTime, ParameterDirection.Input, dt));
                            valueS = "INSERT INTO ADD_DATA VALUES (a0,{0},{1},{2});";
                            AdditionalEnd = " END; ";
                            values_prefix = "";
                            break;
                        case ServerTypes.MSSQL:
                            // SQL Server: Record_Add returns @a0 as an OUTPUT argument, and a
                            // single INSERT with a comma-separated VALUES list follows; the header
                            // fields go in as command parameters.
                            cmd = FStg.NewCommand(string.Format(
                                "declare @a0 INT EXEC Record_Add {0},{1},{2},{3},@a0 OUTPUT "
                                + "INSERT INTO UPDATE_DATA VALUES "
                                , "@GroupID", "@OnDate", "@State", "@Ind"), CommandType.Text);
                            cmd.Parameters.Add(
                                FStg.NewParameter("GroupID", DbType.Int32, ParameterDirection.Input, AGroup.ID));
                            cmd.Parameters.Add(
                                FStg.NewParameter("OnDate", DbType.DateTime, ParameterDirection.Input, dt));
                            cmd.Parameters.Add(
                                FStg.NewParameter("State", DbType.Int32, ParameterDirection.Input, Mode));
                            cmd.Parameters.Add(
                                FStg.NewParameter("Ind", DbType.Int32, ParameterDirection.Input, Idx));
                            break;
                        case ServerTypes.MySQL:
                            // MySQL: the time is written into the text as a literal, and @a0 is
                            // the session variable that the CALL fills. The ON DUPLICATE KEY
                            // clause makes a repeated key overwrite both values.
                            cmd = FStg.NewCommand(string.Format("CALL Record_Add({0},{1},{2},{3}, @a0); INSERT INTO DATA VALUES "
                                , AGroup.ID, "'" + dt.ToString("yyyy-MM-dd HH:mm:ss") + "'", Mode, Idx), CommandType.Text);
                            AdditionalEnd = " ON DUPLICATE KEY UPDATE param_value=VALUES(param_value), measure_value=VALUES(measure_value);";
                            break;
                        case ServerTypes.Firebird:
                            // Firebird: an EXECUTE BLOCK that upserts the record row matched on
                            // adapter, time and index, and returns its ID into a0. Each value then
                            // becomes its own upsert statement.
                            AdditionalStart = "EXECUTE BLOCK AS DECLARE VARIABLE a0 INT; BEGIN " + string.Format(
                                    "UPDATE OR INSERT INTO RECORDS (ID_ADAPTER,RECORD_TIME,STATUS,RECORD_INDEX) VALUES ({0},'{1}',{2},{3}) MATCHING (ID_ADAPTER,RECORD_TIME,RECORD_INDEX) RETURNING ID_RECORD INTO :a0; "
                                , AGroup.ID, dt.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture), Mode, Idx);
                            cmd = FStg.NewCommand(AdditionalStart, CommandType.Text);
                            valueS = "UPDATE OR INSERT INTO DATA VALUES (:a0,{0},{1},{2}); ";
                            values_prefix = "";
                            AdditionalEnd = " END; ";
                            break;
                        default:
                            return null;
                    }
                    // Every command, the first and each Firebird continuation, is bound to the writer's
                    // own connection.
                    cmd.Connection = connect;

                    for (int i = 0; i < pIDs.Count; i++)
                    {
                        // From the second row on, the prefix goes in front of the template. SQL
                        // Server and MySQL rows then read "(...), (...)", while Oracle and
                        // Firebird rows are whole statements and need no separator.
                        if(i == 1)
                            valueS = values_prefix + valueS;
                        else if(i > 0 && i%84==0 && FStg.SType == ServerTypes.Firebird)
                        {
                            cmd.CommandText += AdditionalEnd;
                            AddCommand(cmd);
                            cmd = FStg.NewCommand(AdditionalStart, CommandType.Text);
                            cmd.Connection = connect;
                        }

                        // The invariant-culture "G" format keeps a dot as the decimal separator
                        // whatever the machine locale, so 1.5 is never written as 1,5 inside the
                        // SQL.
                        string realValue = string.Format(valueS
                            , pIDs[i].ToString()
                            , ParamValues[i].ToString("G", CultureInfo.InvariantCulture)
                            , MeasureValues[i].ToString("G", CultureInfo.InvariantCulture));

                        cmd.CommandText += realValue;
                    }
                    cmd.CommandText += AdditionalEnd;
                }
                else
                {
                    // For a nonzero method, current values go to the _CUR tables with a separate
                    // SELECT for each value. Two values give "SELECT
                    // @AdapterID,@id0,@value0,@mvalue0 UNION ALL SELECT
                    // @AdapterID,@id1,@value1,@mvalue1", with matching parameters added.
                    // MySQL needs the separator, and replaces the existing current rows by key.
                    bool mySQL = FStg.SType == ServerTypes.MySQL;
                    cmd = FStg.NewCommand("INSERT INTO RECORDS_CUR SELECT @AdapterID, @RecTime "
                        + (mySQL ? "ON DUPLICATE KEY UPDATE RECORD_TIME=VALUES(RECORD_TIME); " : "")
                        + "INSERT INTO DATA_CUR ", CommandType.Text);
                    cmd.Connection = connect;
                    cmd.Parameters.Add(FStg.NewParameter("AdapterID", DbType.Int32, ParameterDirection.Input, AGroup.ID));
                    cmd.Parameters.Add(FStg.NewParameter("RecTime", DbType.DateTime, ParameterDirection.Input, dt));
                    for (int i = 0; i < pIDs.Count; i++)
                    {
                        string id = "id" + i.ToString();
                        string v = "value" + i.ToString();
                        string m = "mvalue" + i.ToString();
                        string cv = string.Format("SELECT @AdapterID,@{0},@{1},@{2} ", id, v, m);
                        cmd.CommandText += (i == 0) ? cv : "UNION ALL " + cv;
                        cmd.Parameters.Add(FStg.NewParameter(id, DbType.Int32, ParameterDirection.Input, pIDs[i]));
                        cmd.Parameters.Add(FStg.NewParameter(v, DbType.Double, ParameterDirection.Input, ParamValues[i]));
                        cmd.Parameters.Add(FStg.NewParameter(m, DbType.Double, ParameterDirection.Input, MeasureValues[i]));
                    }
                    if (mySQL)
                        cmd.CommandText += "ON DUPLICATE KEY UPDATE PARAM_VALUE=VALUES(PARAM_VALUE), MEASURE_VALUE=VALUES(MEASURE_VALUE)";
                }
                return cmd;
            }
            else
                return null;
        }

        private void AddCommand(IDbCommand aCmd)
        {
            // The lock keeps the add from overlapping the worker's count and removal; the event is
            // set after the lock is released.
            lock (FQueue)
            {
                FQueue.Add(aCmd);
            }
            wakeEvent.Set();
        }
        public void AddItem(ParameterGroup AGroup, Array AData)
        {
            // Commands are built on the caller's thread, and a null result (no mappable values or
            // an unknown server) queues nothing.
            IDbCommand cmd = this.PrepareSQL(AGroup, AData);
            if (cmd != null)
                AddCommand(cmd);
        }
        private void Execute()
        {
            int curLength = 0;
            bool terminate = false;
            // Each pass checks the queue size under the lock. If the queue is not empty, the
            // worker drains it in one transaction scope, including commands added during the
            // drain; only a pass that finds the queue empty waits for the next signal.
            while (!terminate)
            {
                // The stop flag is read before the queue, so what was queued before Terminate is
                // still drained on this pass.
                terminate = FThreadTerminate;
                lock (FQueue)
                {
                    curLength = FQueue.Count;
                }
                if (curLength > 0)
                {
                    using (TransactionScope ts = new TransactionScope())
                    {
                        // The connection was opened before the scope, so it joins the batch's transaction here.
                        ((System.Data.Common.DbConnection)connect).EnlistTransaction(Transaction.Current);
                        while (curLength > 0)
                        {
                            // Если очередь не пуста, получаем первый элемент
                            IDbCommand cmd = FQueue[0];
                            try
                            {
                                // Any exception from a single command is swallowed. That command
                                // is still removed and disposed, the batch goes on, and the scope
                                // is still completed.
                                cmd.ExecuteNonQuery();
                            }
                            catch
                            { }
                            lock (FQueue)
                            {
                                FQueue.RemoveAt(0);
                            }
                            cmd.Dispose();
                            lock (FQueue)
                            {
                                curLength = FQueue.Count;
                            }
                        }
                        ts.Complete();
                    }
                }
                else if (!terminate)
                    wakeEvent.WaitOne();
            }
        }
    }
}
