/*
 * Holds a value, its measured counterpart, a record ID and an existence flag. EmptyValue marks
 * absence with ID -1 and Exists false.
 */
#region using
using System.Data.Common;
using System.Xml.Serialization;
using System.Transactions;
#endregion using
namespace MSSQLDrvDotNet {
	public struct TDatabaseValueExt {
		public double Value;
		public double MeasureValue;
		public int ID;
		public bool Exists;
		public static TDatabaseValueExt EmptyValue {
			get { return new TDatabaseValueExt() {
				Value = 0,
				MeasureValue = 0,
				ID = -1,
				Exists = false
			}; }
		}
	}
}
