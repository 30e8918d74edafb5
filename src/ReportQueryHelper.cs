#region
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Transactions;
#endregion
namespace MSSQLDrvDotNet {
	/// <summary>
	/// Запрос значений параметров для формирования отчетов и событий
	/// </summary>
	public class ReportQueryHelper {
		private const double _OneSec = 0d;

		StorageNet Storage;
		int FDeviceID;
		int FAdapterID;
		int FMethodType;
		DateTime FStartTime;
		DateTime FFinishTime;
		double FTimeInc;
		List<TParameterRec> FParameters = new List<TParameterRec>();
		List<DateTime> FTimes = new List<DateTime>();
		List<int> FStatuses = new List<int>();

		/// <summary>
		/// Идентификатор прибора
		/// </summary>
		public int ID_Device { get { return this.FDeviceID; } }
		/// <summary>
		/// Идентификатор адаптера
		/// </summary>
		public int ID_Adapter { get { return this.FAdapterID; } }
		/// <summary>
		/// Метод расчета
		/// </summary>
		public int MethodType { get { return this.FMethodType; } }
		/// <summary>
		/// Время регистрации в запросе
		/// </summary>
		public DateTime StartTime { get { return this.FStartTime; } }
		/// <summary>
		/// Время начала регистрации в запросе
		/// </summary>
		public DateTime FinishTime { get { return FFinishTime; } }
		/// <summary>
		/// Интервал расчета в запросе
		/// </summary>
		public double TimeInc { get { return this.FTimeInc; } }
		/// <summary>
		/// Количество параметров в запросе
		/// </summary>
		public int ParamCount { get { return FParameters.Count; } }
		/// <summary>
		/// Создает объект запроса расчета в запрос расчета к системе
		/// </summary>
		/// <param name="Storage"></param>
		/// <param name="DeviceID"></param>
		/// <param name="AdapterID"></param>
		/// <param name="MethodType"></param>
		/// <param name="StartTime"></param>
		/// <param name="FinishTime"></param>
		/// <param name="TimeInc"></param>
		/// <param name="IDParams"></param>
		public ReportQueryHelper(StorageNet Storage, int DeviceID, int AdapterID, int MethodType, DateTime StartTime, DateTime FinishTime, double TimeInc, List<int> IDParams) {
			this.Storage = Storage;
			FDeviceID = DeviceID;
			FAdapterID = AdapterID;
			FMethodType = MethodType;
			this.FStartTime = StartTime;
			this.FFinishTime = FinishTime;
			FTimeInc = TimeInc;
			FParameters = new List<TParameterRec>();
			foreach (int ID in IDParams) {
				TParameterRec PM = new TParameterRec();
				PM.ID_Param = ID;
				PM.Values = new List<ParamEnhValue>();
				FParameters.Add(PM);
			}
		}
		/// <summary>
		/// Возвращает значение параметра по его номеру и индексу записи
		/// </summary>
		public ParamEnhValue GetParamValue(int AParamIdx, int ARecIdx) {
			return FParameters[AParamIdx].Values[ARecIdx];
		}
		/// <summary>
		/// Устанавливает значение параметра по его номеру и индексу записи
		/// </summary>
		/// <param name="AParamIdx">Индекс параметра</param>
		/// <param name="ARecIdx">Индекс записи</param>
		/// <param name="Value">Устанавливаемое значение параметра</param>
		public void SetParamValue(int AParamIdx, int ARecIdx, ParamEnhValue Value) {
			FParameters[AParamIdx].Values[ARecIdx] = Value;
		}
		/// <summary>
		/// Возвращает время записи по ее индексу
		/// </summary>
		/// <param name="AIndex">Индекс записи</param>
		/// <returns>Время записи</returns>
		public DateTime GetRec_Time(int AIndex) {
			return FTimes[AIndex];
		}
		/// <summary>
		/// Устанавливает время записи по ее индексу
		/// </summary>
		/// <param name="AIndex">Индекс записи</param>
		/// <param name="Value">Устанавливаемое время записи</param>
		public void SetRec_Time(int AIndex, DateTime Value) {
			FTimes[AIndex] = Value;
		}
		/// <summary>
		/// Возвращает запись - результата запроса параметров по ее индексу
		/// </summary>
		/// <param name="AParamIdx">Индекс записи параметра</param>
		/// <returns>Запись - результат запроса параметров</returns>
		public TParameterRec GetParamRec(int AParamIdx) {
			return FParameters[AParamIdx];
		}
		/// <summary>
		/// Возвращает количество целых интервалов расчета от начала запроса до заданного времени.
		/// Считается в тиках: через дни в double целое число шагов выходит чуть меньше целого и теряется при отсечении
		/// </summary>
		int _Steps(DateTime ATime) {
			return (int)((ATime - StartTime).Ticks / TimeSpan.FromDays(TimeInc).Ticks);
		}
		int PrepareCalcArrays(ref List<TimeInterval> ATimes, ref List<TParameterRec> AParams) {
			ATimes.Clear();
			AParams.Clear();
			int Result = _Steps(FinishTime);
			FStatuses.Clear();
			ParamEnhValue V;
			for (int I = 0; I < Result; I++) {    //Вычисление количества интервалов запроса по времени и заполнение массива значений параметров
				TimeInterval RT = new TimeInterval();
				RT.Start = StartTime.AddDays(I * TimeInc);
				RT.Finish = StartTime.AddDays((I + 1) * TimeInc);
				ATimes.Add(RT);
				FStatuses.Add(-1);
			}
			V.Value = 0;
			V.IsNull = 1;
			for (int I = 0; I < ParamCount; I++) {    // Инициализация массивов значениями NULL
				TParameterRec R = new TParameterRec();
				R.ID_Param = FParameters[I].ID_Param;
				List<ParamEnhValue> VS = new List<ParamEnhValue>();
				for (int J = 0; J < Result; J++) VS.Add(V);
				R.Values = VS;
				AParams.Add(R);
			}
			return Result;
		}
		/// <summary>
		/// Добавляет запись в запрос на расчет
		/// </summary>
		public int AddRecord(DateTime ARecTime, int ARecStatus) {
			FTimes.Add(ARecTime);
			FStatuses.Add(ARecStatus);
			ParamEnhValue V;    // значения новой записи - NULL, пока их не задаст SetParamValue
			V.Value = 0;
			V.IsNull = 1;
			foreach (TParameterRec PM in FParameters) PM.Values.Add(V);
			return FTimes.Count - 1; // индекс записи
		}
		///  <summary>
		/// Осуществляет запрос расчета по переменным с тем сохранением одинаковых значений параметров метода расчета BEGIN
		///  </summary>
		///  <param name="AValuesOnBegin">Сохранять ли одинаковые значения в записи или нет</param>
		///  <param name="AList">Возвращает список значений, рассчитанных по запросу</param>
		///  <returns>Возвращает TRUE, если запрос выполнен и FALSE при ошибке выполнения</returns>
		public bool GetVarValues(bool AValuesOnBegin, out TReportQueryResult AList) {
			AList = new TReportQueryResult();
			AList.Times = new List<TimeInterval>();
			AList.Values = new List<TParameterRec>();
			int RecordCnt = PrepareCalcArrays(ref AList.Times, ref AList.Values);
			return Storage._Get_Report_VarValues(this.FAdapterID, this.FStartTime, this.TimeInc, RecordCnt, AValuesOnBegin, ref AList.Values);
		}
		///  <summary>
		/// Осуществляет запрос расчета по переменным с тем сохранением одинаковых значений параметров и флагом записи метода расчета STEP
		///  </summary>
		///  <param name="AValuesOnBegin">Сохранять ли одинаковые значения в записи или нет</param>
		///  <param name="ATimes">Возвращает список интервалов расчета</param>
		///  <param name="AParams">Возвращает список параметров записей метода расчета STEP</param>
		///  <param name="AIntervalNums">Возвращает список с номерами интервала записей метода расчета STEP</param>
		///  <returns>Возвращает TRUE, если запрос выполнен и FALSE при ошибке выполнения</returns>
		public bool GetVarValuesWithFlags(bool AValuesOnBegin, out List<TimeInterval> ATimes, out List<TParameterRec> AParams, out List<int> AIntervalNums) {
			ATimes = new List<TimeInterval>();
			AParams = new List<TParameterRec>();
			AIntervalNums = new List<int>();
			int RecordCnt = PrepareCalcArrays(ref ATimes, ref AParams);
			return Storage._Get_Report_VarValues_With_Flags(this.FAdapterID, this.FStartTime, this.TimeInc, RecordCnt, AValuesOnBegin, 
				ref AParams, ref FStatuses, ref AIntervalNums);
		}
		///  <summary>
		/// Осуществляет запрос расчета по переменным с тем сохранением одинаковых значений параметров и флагом записи метода расчета SUM
		///  </summary>
		/// <param name="AList">Возвращает список значений, рассчитанных по запросу</param>
		///  <returns>Возвращает TRUE, если запрос выполнен и FALSE при ошибке выполнения</returns>
		public bool GetVarValuesSum(out TReportQueryResult AList) {
			List<TimeInterval> ATimes = new List<TimeInterval>();
			List<TParameterRec> AParams = new List<TParameterRec>();
			int RecordCnt = PrepareCalcArrays(ref ATimes, ref AParams);
			List<int> AIntervalNums = new List<int>();
			for (int i = 0; i < RecordCnt; i++) AIntervalNums.Add(-1);
			bool res = Storage._Get_Report_VarValues(this.FAdapterID, this.FStartTime, this.TimeInc, RecordCnt, false, ref AParams);
			if (res) {
				for (int I = 0; I < ATimes.Count; I++) {
					DateTime TS = ATimes[I].Finish;
					int dst = _Steps(TS);
					if (dst >= 0 && dst < RecordCnt) {
						for (int J = 0; J < ParamCount; J++) {
							ParamEnhValue V = AParams[J].Values[dst];
							V.Value = V.Value + AParams[J].Values[I].Value;
							if ((V.IsNull == 1) && (AParams[J].Values[I].IsNull == 0)) V.IsNull = 0;
							AParams[J].Values[dst] = V;
						}
					}
				}
			}
			AList.Times = ATimes;
			AList.Values = AParams;
			return res;
		}
		///  <summary>
		/// Осуществляет запрос расчета по переменным с тГем сохранением одинаковых значений параметров и флагом записи метода расчета DELTA
		///  </summary>
		/// <param name="AList">Возвращает список значений, рассчитанных по запросу</param>
		///  <returns>Возвращает TRUE, если запрос выполнен и FALSE при ошибке выполнения</returns>
		public bool GetVarDelta(out TReportQueryResult AList) {
			AList = new TReportQueryResult();
			List<bool> Integral = new List<bool>();
			List<double> OverloadValueList = new List<double>();
			List<TimeInterval> NTimes;
			List<TParameterRec> QueryList;
			List<TParameterRec> NList = new List<TParameterRec>();
			int RecordCnt, KLen, dst;
			List<int> RIdxArr;
			ParamEnhValue QVal, Val1, V, NullValue;
			NullValue.Value = 0;
			NullValue.IsNull = 1;
			DateTime Finish = FFinishTime;    // запрос ведется на интервал дальше, время окончания восстанавливается после него
			FFinishTime = FFinishTime.AddDays(TimeInc);
			RecordCnt = _Steps(FinishTime);
			for (int i = 0; i < ParamCount; i++) {
				TParameterRec rec;
				rec.ID_Param = FParameters[i].ID_Param;
				rec.Values = new List<ParamEnhValue>();
				for (int j = 0; j < RecordCnt; j++) rec.Values.Add(NullValue);
				NList.Add(rec);
			}
			bool res = GetVarValuesWithFlags(true, out NTimes, out QueryList, out RIdxArr);
			FFinishTime = Finish;
			if (!res) return res;
			if (QueryList.Count > 0) {    //Получение информации о параметрах - идентификаторах записей
				Integral = new List<bool>();
				OverloadValueList = new List<double>();
				for (int i = 0; i < QueryList.Count; i++) {
					TDB_ParamRecExt rec;
					if (Storage._Param_GetInfo(QueryList[i].ID_Param, out rec)) {
						Integral.Add(rec.ParamType == ParamType.Integral);
						OverloadValueList.Add(rec.OverloadValue);
					} else {
						Integral.Add(false);
						OverloadValueList.Add(0);
					}
				}
			}
			int PNum = QueryList.Count;
			KLen = RIdxArr.Count;
			for (int i = 0; i < PNum; i++) {
				for (int ii = 0; ii <= KLen - 2; ii++) {
					dst = RIdxArr[ii + 1];
					if (dst < 0 || RIdxArr[ii] < 0) continue;
					V = NList[i].Values[RIdxArr[ii]]; //V - текущее значение результата - хранится в расписании под 1-ым ключем записи
					QVal = QueryList[i].Values[ii + 1];
					if ((QVal.IsNull == 0) && (FStatuses[ii + 1] != -1) && ((FStatuses[ii + 1] & 2) != 0)) {
						NList[i].Values[dst] = NullValue;
						continue;
					}
					Val1 = QueryList[i].Values[ii];
					if ((Val1.IsNull == 1) || (QVal.IsNull == 1)) continue;
					V.IsNull = 0;
					V.Value = V.Value + QVal.Value - Val1.Value;
					if (Integral[i] && (V.Value < 0.0)) V.Value += OverloadValueList[i];
					NList[i].Values[RIdxArr[ii]] = V;
				}
			}
			if (NTimes.Count > 0) NTimes.RemoveAt(NTimes.Count - 1);
			AList.Times = NTimes;
			AList.Values = NList;
			return res;
		}
		///  <summary>
		/// Осуществляет запрос расчета по переменным с тем сохранением одинаковых значений параметров и флагом записи метода расчета OR
		/// Расчитывается побитовое ИЛИ  (not and) всех параметров метода расчета OR в пределах интервала
		///  </summary>
		/// <param name="AList">Возвращает список значений, рассчитанных по запросу</param>
		///  <returns>Возвращает TRUE, если запрос выполнен и FALSE при ошибке выполнения</returns>
		public bool GetVarOR(out TReportQueryResult AList) {
			AList = new TReportQueryResult();

			double QVal, Val;
			ParamEnhValue PVal, PNValue;
			List<TimeInterval> NTimes = new List<TimeInterval>();
			List<TParameterRec> NList = new List<TParameterRec>();
			int RecordCnt = PrepareCalcArrays(ref NTimes, ref NList);
			bool res = Storage._Get_Report_VarValues(this.FAdapterID, this.FStartTime, this.TimeInc, RecordCnt, false, ref NList);
			for (int i = 0; i < NTimes.Count; i++) {
				int dst = _Steps(NTimes[i].Start);
				if (dst < 0 || dst >= RecordCnt) continue;
				for (int j = 0; j < NList.Count; j++) {
					PVal = NList[j].Values[dst];
					PNValue = NList[j].Values[i]; // индексом записи
					if (PVal.IsNull == 1) QVal = 0.0; else QVal = PVal.Value;
					if (PNValue.IsNull == 1) Val = 0.0; else Val = PNValue.Value;
					PVal.Value = (int)QVal | (int)Val;
					PVal.IsNull = (short)(PVal.IsNull & PNValue.IsNull);
					NList[j].Values[dst] = PVal;
				}
			}
			AList.Times = NTimes;
			AList.Values = NList;
			return res;
		}
		///  <summary>
		/// Осуществляет запрос расчета по переменным с тем сохранением одинаковых значений параметров и флагом записи метода расчета AVG
		///  </summary>
		/// <param name="AList">Возвращает список значений, рассчитанных по запросу</param>
		///  <returns>Возвращает TRUE, если запрос выполнен и FALSE при ошибке выполнения</returns>

		public bool GetVarAVG(out TReportQueryResult AList) {
			double QVal, Val;
			ParamEnhValue PVal, PNValue;

			AList = new TReportQueryResult();
			List<TimeInterval> NTimes = new List<TimeInterval>();
			List<TParameterRec> NList = new List<TParameterRec>();
			int RecordCnt = PrepareCalcArrays(ref NTimes, ref NList);
			List<TimeInterval> QTimes = new List<TimeInterval>();
			List<TParameterRec> QList = new List<TParameterRec>(); // значения запроса, а NList накапливает суммы интервалов
			PrepareCalcArrays(ref QTimes, ref QList);
			int[,] NIdx = new int[ParamCount, RecordCnt];
			for (int i = 0; i < ParamCount; i++) {
				for (int j = 0; j < RecordCnt; j++) NIdx[i, j] = 0;
			}
			bool res = Storage._Get_Report_VarValues(this.FAdapterID, this.FStartTime, this.TimeInc, RecordCnt, false, ref QList);

			if (res) {
				for (int i = 0; i < RecordCnt; i++) {
					DateTime StartDate = NTimes[i].Start;
					int dst = _Steps(StartDate);
					int dst2 = _Steps(StartDate.AddDays(-_OneSec));
					if (dst >= 0 && dst < RecordCnt) {
						for (int j = 0; j < NList.Count; j++) {
							PNValue = QList[j].Values[i];
							if (PNValue.IsNull == 1) continue;
							PVal = NList[j].Values[dst];
							if (PVal.IsNull == 1) QVal = 0.0; else QVal = PVal.Value;
							if (PNValue.IsNull == 1) Val = 0.0; else Val = PNValue.Value;
							PVal.Value = QVal + Val;
							PVal.IsNull = (short)(PVal.IsNull & PNValue.IsNull);
							NList[j].Values[dst] = PVal;
							if (PVal.IsNull == 0) ++NIdx[j, dst];
						}
					}
					if (dst != dst2 && dst2 >= 0 && dst2 < RecordCnt) {
						for (int j = 0; j < NList.Count; j++) {
							PNValue = QList[j].Values[i];
							if (PNValue.IsNull == 1) continue;
							PVal = NList[j].Values[dst2];
							if (PVal.IsNull == 1) QVal = 0.0; else QVal = PVal.Value;
							if (PNValue.IsNull == 1) Val = 0.0; else Val = PNValue.Value;
							PVal.Value = QVal + Val;
							PVal.IsNull = (short)(PVal.IsNull & PNValue.IsNull);
							NList[j].Values[dst2] = PVal;
							if (PVal.IsNull == 0) ++NIdx[j, dst2];
						}
					}
				}
				for (int j = 0; j < NList.Count; j++) {
					for (int i = 0; i < NList[j].Values.Count; i++) {
						PVal = NList[j].Values[i];
						if (PVal.IsNull == 0) PVal.Value = PVal.Value / NIdx[j, i];
						NList[j].Values[i] = PVal;
					}
				}
			} else {
				NList.Clear();
				NTimes.Clear();
			}
			AList.Times = NTimes;
			AList.Values = NList;
			return res;
		}

	}
}
