/*
 * Models stored users: a User holds one user's login, password, name, info and permission, loaded
 * from storage when it is built and written back by Update. Users keeps the list of user IDs from
 * storage, resolves users by ID, index or login, and creates new users in storage and in the list.
 * All reads and writes go through the driver's _User_ and _Users_ helpers on the shared StorageNet
 * instance.
 */
using System.Collections.Generic;

namespace MSSQLDrvDotNet
{
    // Класс, описывающий пользователя
    // Экземпляры класса формируются списком в серверном объекте TStorageNet.
    // Метод Users возвращает список объектов - групп экземпляров класса TUser.
    public class User : DataObject
    {
        string FLogin;
        string FPassword;
        string FInfo;
        string FName;
        protected UserPermission FPermission;
        public override string Name { get => FName; set => FName = value; }

        /// <summary>
        /// On a failed read every field is reset to empty and Permission is set to User, the
        /// lowest level; the helper's outcome is returned.
        /// </summary>
        public override bool Refresh()
        {
            TDB_UserInfo _U;
            bool aRes = Storage._User_GetInfo(FID, out _U);
            if (aRes)
            {
                FLogin = _U.Login;
                FPassword = _U.Pwd;
                FPermission = _U.Permission;
                FInfo = _U.Info;
                FName = _U.Name;
            }
            else
            {
                FLogin = "";
                FPassword = "";
                FPermission = UserPermission.User;
                FInfo = "";
                FName = "";
            }
            return aRes;
        }

        public override bool Drop()
        {
            // The user is deleted in storage, then the fields are reloaded from storage, and the
            // delete's outcome is returned.
            bool aRes = Storage._User_Delete(FID);
            Refresh();
            return aRes;
        }

        public override bool Update()
        {
            // Writes name, password, info and permission for this ID; Login is not among the
            // written fields.
            return Storage._User_SetInfo(FID, FName , FPassword , FInfo, FPermission);

        }

        // В конструкторе класса происходит загрузка свойств объекта из БД с помощью метода «Refresh»
        public User(StorageNet AStorage, int AUserID)
            : base(AStorage, AUserID)
        {
            // Loads the fields at construction, so a new User already reflects storage, or the
            // reset values if the read fails.
            Refresh();
        }

        // Информация о пользователе
        public string Info { get => FInfo; set => FInfo = value; }
        // Логин пользователя
        public string Login { get => FLogin; set => FLogin = value; }
        // Пароль пользователя
        public string Password { get => FPassword ?? ""; set => FPassword = value; }

        // Разрешения пользователя
        public UserPermission Permission { get => FPermission; set => FPermission = value; }
    }
    // Класс - группа экземпляров класса TUser. 
    // Экземпляр класса формируется серверным объектом TStorageNet «на-лету» в 
    // момент обращения к соответствующему методу. 
    public class Users : RootContainer
    {
        protected override object CreateItemObj(int AID)
        {
            return new User(Storage, AID);
        }

        public override bool Refresh()
        {
            // The list is cleared and refilled with one null entry per stored ID, so only IDs are
            // held until an object is set for an entry.
            List<int> IDs = Storage._Users_Enum();
            this.FList.Clear();
            for (int i = 0; i < IDs.Count; i++)
                this.FList.Add(null, IDs[i]);
            return true;
        }

        public Users(StorageNet AStorage)
            : base(AStorage)
        {
            Refresh();
        }
        // Метод, возвращающий экземпляр класса TUser по его идентификатору
        public User ByID(int aID)
        {
            return this.FList.ItemByID(aID) as User;
        }
        // Метод, возвращающий экземпляр класса TUser по его порядковому индексу в дочернем списке
        public User ByIndex(int aIndex)
        {
            return this.FList.ItemByIdx(aIndex) as User;
        }
        // Метод, возвращающий экземпляр класса TUser по логину пользователя.
        public User ByLogin(string aLogin)
        {
            int UserID;
            // The login is resolved to an ID in storage, and the user is then taken from the list;
            // an unknown login gives null.
            if (Storage._User_GetID(aLogin, out UserID))
                return this.FList.ItemByID(UserID) as User;
            else
                return null;
        }
        // Кол-во экземпляров класса TUser
        public int Count
        {
            get
            {
                return this.FList.Count;
            }
        }
        // Метод, создающий нового пользователя
        public User CreateUser(string aLogin, string aName, string aPassword, UserPermission aPermission)
        {
            int UserID;
            // A storage failure returns null and leaves the list unchanged; on success the new
            // User is built, which reads it back from storage, and is added under its ID.
            if (Storage._User_Add(aLogin, aPassword, aName, aPermission, out UserID))
            {
                User res = (User)CreateItemObj(UserID);
                this.FList.Add(res, UserID);
                return res;
            }
            else
                return null;
        }
    }

}
