/*
 * Builds, from a key string and the devices registered on the machine, the allowed device types,
 * the device and component limit flags, and the per-component flags. The constructor enumerates
 * registry devices first. An empty key or a lone backslash includes every registry device. Any
 * other key is parsed as an INI, and only listed GUIDs that the registry also knows are kept. The
 * three other types each read their own INI section, and IncludedCompsByID answers component
 * lookups afterwards.
 */
#region
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
#endregion
namespace MSSQLDrvDotNet {
	public class PowerSoftKey {
		bool _Registered;
		bool _NoDeviceLimit;
		int _MaxDevs;
		bool _NoSoftLimit;
		SoftSupportDeviceType[] _Devices;
		SoftSupportComponents[] _Comps;
		/// <summary>
		/// The special strings are checked before IniFile.Load. In both special cases devices get a
		/// null INI, so each type keeps LimitNum true with Min and Max 0.
		/// </summary>
		public PowerSoftKey(string S) {
			TRDDev[] RealDevices = EnumRegDevs();
			if (S == "") {	//Демо - все устройства
				_NoDeviceLimit = false;
				_NoSoftLimit = false;
				_MaxDevs = 0;
				_Comps = new SoftSupportComponents[0];
				_Devices = new SoftSupportDeviceType[RealDevices.Length];
				for (int i = 0; i < RealDevices.Length; i++) {
					_Devices[i] = new SoftSupportDeviceType(RealDevices[i].CLSID, RealDevices[i].Name, null);
				}
			} else if (S == @"\") {	//НОВЫЙ СТАТУС - НЕТ ОГРАНИЧЕНИЙ
				_NoDeviceLimit = true;
				_NoSoftLimit = true;
				_MaxDevs = 0;
				_Devices = new SoftSupportDeviceType[RealDevices.Length];
				for (int i = 0; i < RealDevices.Length; i++) {
					_Devices[i] = new SoftSupportDeviceType(RealDevices[i].CLSID, RealDevices[i].Name, null);
				}
			} else {
				IniFile ini = new IniFile();
				ini.Load(S);
				//Проверка на зарегистрированность
				_Registered = !(ini.GetSection("Desc tmp") == null);
				// Without a "Desc tmp" section the key counts as unregistered: limits stay on and
				// no components are included.
				if (!_Registered) {
					_NoDeviceLimit = false;
					_NoSoftLimit = false;
					_MaxDevs = 0;
					_Comps = new SoftSupportComponents[0];
				} else {
					_NoDeviceLimit = ini.GetKeyValue("Desc tmp", "Без ограничений") == "1";
					// A missing or non-numeric maximum gives 0. Any positive maximum overrides
					// "Без ограничений", so that flag set to "1" with a maximum of 5 still builds
					// a device list.
					if (!int.TryParse(ini.GetKeyValue("Desc tmp", "Максимум устройств"), out _MaxDevs)) _MaxDevs = 0;
					if (_MaxDevs > 0) _NoDeviceLimit = false;
					if (!_NoDeviceLimit) {
						_Devices = new SoftSupportDeviceType[0];
						if (ini.GetSection("Device list") != null) {
							ICollection Keys = ini.GetSection("Device list").Keys;
							if (Keys != null) {
								foreach (IniFile.IniSection.IniKey k in Keys) {
									// Each key name must be a GUID string, or the Guid constructor
									// throws. GUIDs absent from the registry devices are skipped.
									Guid CLSID = new Guid(k.Name);
									int i = GuidIdx(RealDevices, CLSID);
									if (i == -1) continue;
									Array.Resize<SoftSupportDeviceType>(ref _Devices, _Devices.Length + 1);
									_Devices[_Devices.Length - 1] = new ExtSoftSupportDevice(CLSID, RealDevices[i].Name, ini);
								}
							}
						}
					}
					_NoSoftLimit = ini.GetKeyValue("Desc soft", "Без ограничений").ToLower() == "1";
					if (!_NoSoftLimit) {
						_Comps = new SoftSupportComponents[0];
						if (ini.GetSection("Soft list") != null) {
							ICollection Keys = ini.GetSection("Soft list").Keys;
							if (Keys != null) {
								foreach (IniFile.IniSection.IniKey k in Keys) {
									// The first three characters of the key name are dropped and
									// the rest must parse as an int, so "abc12" yields ID 12.
									// Non-numeric remainders are skipped, and the key value
									// becomes the component name.
									string AID = k.Name.Substring(3, k.Name.Length - 3);
									int ID;
									if (!int.TryParse(AID, out ID)) continue;
									Array.Resize<SoftSupportComponents>(ref _Comps, _Comps.Length + 1);
									_Comps[_Comps.Length - 1] = new SoftSupportComponents(ID, k.Value, ini);
								}
							}
						}
					}
				}
			}
		}
		int GuidIdx(TRDDev[] RD, Guid G) {
			int ret = -1;
			for (int i = 0; i < RD.Length; i++) {
				if (RD[i].CLSID.Equals(G)) {
					ret = i;
					break;
				}
			}
			return ret;
		}
		public bool Registered { get { return _Registered; } }
		public bool NoDeviceLimit { get { return _NoDeviceLimit; } }
		public int MaxDevs { get { return _MaxDevs; } }
		public bool NoSoftLimit { get { return _NoSoftLimit; } }
		TRDDev[] EnumRegDevs() {
			List<TRDDev> ret = new List<TRDDev>();
			// Each value name under this key is a device name and its data is the CLSID string.
			// Values with empty data are skipped.
			Microsoft.Win32.RegistryKey K = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\BridaVex\Энергоресурсы\Power devices objects");
			string[] Keys = K.GetValueNames();
			for (int i = 0; i < Keys.Length; i++) {
				TRDDev RD = new TRDDev();
				RD.Name = Keys[i];
				string S = (string)K.GetValue(Keys[i], "");
				if (S == "") continue;
				RD.CLSID = new Guid(S);
				ret.Add(RD);
			}
			return ret.ToArray();
		}
		public int IncludedDeviceTypesCnt { get { return _Devices.Length; } }
		public SoftSupportDeviceType[] IncludedDeviceTypes { get { return _Devices; } }
		public SoftSupportComponents IncludedCompsByID(int AID) {
			SoftSupportComponents ret = null;
			// With no component limit, any ID is answered by a new component built from a fresh,
			// empty IniFile.
			if (_NoSoftLimit) return new SoftSupportComponents(AID, "Отладочная", new IniFile());
			// The loop has no break, so among duplicate IDs the last match wins. Null is returned
			// when nothing matches.
			for (int i = 0; i < _Comps.Length; i++) {
				if (_Comps[i].Id == AID)
					ret = _Comps[i];
			}
			return ret;
		}
	}
	public class SoftSupportDeviceType {
		Guid _CLSID;
		string _Name;
		bool _LimitNum;
		int _Min, _Max;
		bool _DisableDevCreate;
		public Guid CLSID { get { return _CLSID; } }
		public string Name { get { return _Name; } }
		public bool LimitNum { get { return _LimitNum; } }
		public int Max { get { return _Max; } }
		public int Min { get { return _Min; } }
		public bool DisableDevCreate { get { return _DisableDevCreate; } }
		public SoftSupportDeviceType(Guid ACLSID, string AName, IniFile ini) {
			_CLSID = ACLSID;
			_Name = AName;
			// Settings live in a section named after the CLSID in braced form, such as
			// "{xxxxxxxx-xxxx-xxxx-xxxx-xxxxxxxxxxxx}".
			string SectName = ACLSID.ToString("B");
			// With an INI, limiting requires "Limited DevNum" equal to "1". An unparsable min or
			// max leaves 0.
			_LimitNum = true;
			_Min = 0;
			_Max = 0;
			if (ini != null) {
				_LimitNum = ini.GetKeyValue(SectName, "Limited DevNum").ToLower() == "1";
				if (_LimitNum) {
					int.TryParse(ini.GetKeyValue(SectName, "min"), out _Min);
					int.TryParse(ini.GetKeyValue(SectName, "max"), out _Max);
				}
				_DisableDevCreate = ini.GetKeyValue(SectName, "Dis_Dev_Create").ToLower() == "1";
			}
		}
	}
	public class ExtSoftSupportDevice : SoftSupportDeviceType {
		bool _disableModem;
		public bool DisableModem { get { return _disableModem; } }
		bool _disableNA;
		public bool DisableNA { get { return _disableNA; } }
		bool _disableSN;
		public bool DisableSN { get { return _disableSN; } }
		public ExtSoftSupportDevice(Guid G, string p, IniFile ini)
			: base(G, p, ini) {
			if (ini != null) {
				string SectName = G.ToString("B");
				// These flags come from the same CLSID section as the base settings, and only the
				// value "1" sets them.
				_disableModem = ini.GetKeyValue(SectName, "Dis_Mdm").ToLower() == "1";
				_disableNA = ini.GetKeyValue(SectName, "Dis_NA").ToLower() == "1";
				_disableSN = ini.GetKeyValue(SectName, "Dis_SN").ToLower() == "1";
			}
		}
	}
	public class SoftSupportComponents {
		/// <summary>
		/// This is a struct, so the constructor fills the array elements in place through
		/// _Flags[i].
		/// </summary>
		struct _flag {
			public string Name;
			public bool Checked;
		}
		int _id;
		string _name;
		_flag[] _Flags;
		public int Id { get { return _id; } }
		public string Name { get { return _name; } }
		/// <summary>
		/// The match is exact and case-sensitive. The result is false when there is no section or
		/// the flag is not listed.
		/// </summary>
		public bool this[string n] {
			get {
				if (_Flags == null) return false;
				for (int i = 0; i < _Flags.Length; i++)
					if (_Flags[i].Name.Equals(n)) {
						return _Flags[i].Checked;
					}
				return false;
			}
		}
		public SoftSupportComponents(int J, string p, IniFile ini) {
			_id = J;
			_name = p;
			// For example, ID 7 reads section "SF.7". Without that section _Flags stays null.
			string SectName = "SF." + J.ToString();
			if (ini.GetSection(SectName) == null) return;
			ICollection Keys = ini.GetSection(SectName).Keys;
			_Flags = new _flag[Keys.Count];
			int i = 0;
			foreach (IniFile.IniSection.IniKey k in Keys) {
				_Flags[i].Name = k.Name;
				_Flags[i].Checked = k.Value == "1";
				i++;
			}
		}
	}
}
