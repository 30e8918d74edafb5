#region using
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq.Expressions;
using System.Transactions;
#endregion 
namespace MSSQLDrvDotNet {
	/// <summary>
	/// Родительский объект данных
	/// </summary>
	public abstract class DataObject {
		/// <summary>
		/// Идентификатор
		/// </summary>
		protected int FID;
		StorageNet FStorage;
		/// <summary>
		/// Создает объект
		/// </summary>
		/// <param name="AStorage">Ссылка на объект подключения к базе данных</param>
		/// <param name="AID">Идентификатор записи</param>
		public DataObject(StorageNet AStorage, int AID) {
			FStorage = AStorage;
			FID = AID;
		}
		/// <summary>
		/// Идентификатор
		/// </summary>
		public int ID { get { return this.FID; } }
		/// <summary>
		/// Указатель на подключение в базе данных
		/// </summary>
		public StorageNet Storage { get { return this.FStorage; } }
		/// <summary>
		/// Наименование записи
		/// </summary>
		public virtual string Name {
			get;
			set;
		}
		/// <summary>
		/// Удаление записи
		/// </summary>
		public virtual bool Drop() { return false; }
		/// <summary>
		/// Обновление записи в БД
		/// </summary>
		public virtual bool Update() { return true; }
		/// <summary>
		/// Обновление записи из БД
		/// </summary>
		public virtual bool Refresh() { return true; }
	}
	/// <summary>
	/// Родительский контейнер
	/// </summary>
	public abstract class RootContainer {
		/// <summary>
		/// Объект подключения БД
		/// </summary>
		StorageNet FStorage;
		internal ContainerList FList;

		/// <summary>
		/// Создает родительский контейнер
		/// </summary>
		/// <param name="AStorage">Указатель на подключение к БД</param>
		public RootContainer(StorageNet AStorage) {
			this.FList = new ContainerList();
			FStorage = AStorage;
			this.FList.OnCreateChild += new CreateChildEventHandler(CreateItemObj);
		}
		/// <summary>
		/// Метод создания объекта дочерней записи из контейнера
		/// </summary>
		protected virtual object CreateItemObj(int AID) { return new object(); }
		/// <summary>
		/// Указатель на подключение к БД
		/// </summary>
		public StorageNet Storage { get { return FStorage; } }
		/// <summary>
		/// Обновление списка данных из БД
		/// </summary>
		public virtual bool Refresh() { return true; }
	}
	/// <summary>
	/// Список объектов записей
	/// </summary>
	public class ContainerList {
		private int FMaxCapacity;
		private List<TIntCLRec> FLst = new List<TIntCLRec>();
		/// <summary>
		/// Возвращает количество объектов в списке
		/// </summary>
		public int Count { get { return FLst.Count; } }
		/// <summary>
		/// Создает список объектов контейнера
		/// </summary>
		public ContainerList() { FMaxCapacity = -1; }
		/// <summary>
		/// Событие создания дочерней записи
		/// </summary>
		public event CreateChildEventHandler OnCreateChild;
		/// <summary>
		/// Возвращает объект по его идентификатору записи
		/// </summary>
		/// <param name="ID">Идентификатор записи</param>
		/// <returns>Объект записи для заданного идентификатора</returns>
		public object ItemByID(int ID) {
			TIntCLRec Rc = FLst.Find(new Predicate<TIntCLRec>(delegate (TIntCLRec r) { return r.ID == ID; }));
			if (Rc == null) return null;
			if (Rc.Obj == null) { Rc.Obj = OnCreateChild(ID); }
			return Rc.Obj;
		}
		public object ItemByIdentifier(int AIdentifier) {
			TIntCLRec Rc = FLst.Find(new Predicate<TIntCLRec>(delegate (TIntCLRec r) { return r.Identifier == AIdentifier; }));
			if (Rc == null) return null;
			if (Rc.Obj == null) { Rc.Obj = OnCreateChild(Rc.ID); }
			return Rc.Obj;
		}
		/// <summary>
		/// Возвращает объект записи контейнера по его номеру
		/// </summary>
		/// <param name="Index">Номер записи</param>
		/// <returns>Объект записи по заданному номеру</returns>
		public object ItemByIdx(int Index) {
			if (Index < 0 || Index >= FLst.Count) return null;
			if (FLst[Index].Obj == null) FLst[Index].Obj = OnCreateChild(FLst[Index].ID);
			return FLst[Index].Obj;
		}
		public void SetItemID(object AObj, int ANewID) {
			TIntCLRec Rc = FLst.Find(new Predicate<TIntCLRec>(delegate (TIntCLRec r) { return r.Obj == AObj; }));
			if (Rc == null) return;
			Rc.ID = ANewID;
		}
		public int Add(object AObj, int AID) {
			return Add(AObj, AID, -1);
		}
		/// <summary>
		/// Добавляет заданный объект и с идентификатором в контейнер списка
		/// </summary>
		/// <param name="AObj">Объект записи с типом класса</param>
		/// <param name="AID">Идентификатор записи</param>
		/// <returns>Номер записи в списке объектов контейнера</returns>
		public int Add(object AObj, int AID, int AIdentifier) {
			TIntCLRec obj = new TIntCLRec();
			obj.Obj = AObj;
			obj.ID = AID;
			obj.Identifier = AIdentifier;
			FLst.Add(obj);
			return FLst.Count - 1;
		}
		/// <summary>
		/// Очищает контейнер списка объектов
		/// </summary>
		public void Clear() {
			FLst.Clear();
		}
		/// <summary>
		/// Максимальный размер контейнера
		/// </summary>
		public int MaxCapacity {
			get { return FMaxCapacity; }
			set { FMaxCapacity = value; }
		}
	}
	class TIntCLRec {
		public int ID;
		public int Identifier;
		public object Obj;
	}
}
