#region 
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Runtime.InteropServices;
using System.Transactions;
#endregion
namespace MSSQLDrvDotNet {
	/// <summary>
	/// Параметры одного прибора вернувшиеся по запросу расчета значений за интервалы.
	/// </summary>
	public class ReportParam {
		int FID;
		List<ParamEnhValue> FValues;
		// Массив, отданный через AllValues: закреплен в памяти до следующего чтения или до уничтожения объекта
		GCHandle FAllValues;
		/// <summary>
		/// Создает параметры одного прибора по записи - результату запроса
		/// </summary>
		/// <param name="ARec">Запись - результат запроса</param>
		public ReportParam(TParameterRec ARec) {
			FValues = ARec.Values;
			FID = ARec.ID_Param;
		}
		/// <summary>
		/// Указатель на массив значений параметра
		/// </summary>
		public unsafe int AllValues {
			get {
				if (FValues.Count > 0) {
					System.IO.MemoryStream Stream = new System.IO.MemoryStream();
					System.IO.BinaryWriter Writer = new System.IO.BinaryWriter(Stream);
					foreach (ParamEnhValue V in FValues) {
						Writer.Write(V.Value);
						Writer.Write(V.IsNull);
					}
					IntPtr Result;
					if (FAllValues.IsAllocated) FAllValues.Free();
					FAllValues = GCHandle.Alloc(Stream.ToArray(), GCHandleType.Pinned);
					Result = FAllValues.AddrOfPinnedObject();
					return Result.ToInt32();
				} else {
					return 0;
				}
			}
		}
		~ReportParam() {
			if (FAllValues.IsAllocated) FAllValues.Free();
		}
		/// <summary>
		/// Количество значений (количество интервалов расчета) у параметра
		/// </summary>
		public int Count { get { return FValues.Count; } }
		/// <summary>
		/// Идентификатор параметра
		/// </summary>
		public int ParamID { get { return this.FID; } }
		/// <summary>
		/// Значения параметра
		/// </summary>
		public ParamEnhValue get_Values(int aIndex) {
			return FValues[aIndex];
		}
	}
	/// <summary>
	/// Результат вычисления показаний по интервалам
	/// </summary>
	public class ReportValues {
		List<TimeInterval> FTimes;
		/// <summary>
		/// Список значений параметров
		/// </summary>
		protected List<TParameterRec> FValues;
		List<ReportParam> FParams;
		/// <summary>
		/// Результат запроса расчета значений за итнервалы
		/// </summary>
		public TReportQueryResult ReportQueryResult;

		/// <summary>
		/// Создает объект результата расчета значений по интервалам из записи - результата запроса расчета
		/// </summary>
		/// <param name="AList">Запись - результата расчета значений за интервалы</param>
		public ReportValues(TReportQueryResult AList) {
			ReportQueryResult = AList;
			FTimes = AList.Times;
			FValues = AList.Values;
			FParams = new List<ReportParam>();
			for (int i = 0; i < FValues.Count; i++) FParams.Add(null);
		}
		/// <summary>
		/// Создание записи хранения значений параметра для ReportParam
		/// </summary>
		protected virtual object CreateReportParam(int aIndex) {
			return new ReportParam(this.FValues[aIndex]);
		}
		/// <summary>
		/// Количество интервалов
		/// </summary>
		public int IntervalCount { get { return this.FTimes.Count; } }
		/// <summary>
		/// Количество параметров
		/// </summary>
		public int ParamCount { get { return this.FValues.Count; } }
		/// <summary>
		/// Возвращает интервал по его номеру
		/// </summary>
		public TimeInterval get_Intervals(int aIndex) { return FTimes[aIndex]; }
		/// <summary>
		/// Возвращает массив значений параметра по его номеру 
		/// </summary>
		public ReportParam get_ParamVals(int aIndex) {
			if (aIndex < 0 || aIndex >= FParams.Count) return null;
			ReportParam Param = FParams[aIndex];
			if (Param == null) {
				Param = (ReportParam)CreateReportParam(aIndex);
				FParams[aIndex] = Param;
			}
			return Param;
		}
	}
}
