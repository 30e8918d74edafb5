/*
 * Reads distribution details from a COM object created by class ID in the constructor, keeping
 * fallback values if that fails. The details are build date, key expiry, serial, description,
 * version and hex-encoded key text. HSConv and HexToBin turn the hex into characters. The Key
 * property decodes them once on first access, using Decode to build a byte key for CryptoEngine
 * from the dates, serial and description.
 */
using System;
using System.Collections;
using System.Text;
using FirebirdSql.Data.FirebirdClient;

namespace MSSQLDrvDotNet
{
	public class PowerDistributeInfo
	{
		DateTime _BuildDate;
		DateTime _KeyExpireDate;
		string _SerialNumber;
		string _Description;
		string _Version;

		PowerSoftKey _Key;
		string _KeyStr;
		bool _HaspProtected;
		INotifier _NotifyIntf;

		public DateTime BuildDate
		{
			get
			{
				return _BuildDate;
			}
		}

		public DateTime KeyExpireDate
		{
			get
			{
				return _KeyExpireDate;
			}
		}

		public string SerialNumber
		{
			get
			{
				return _SerialNumber;
			}
		}

		public string Description
		{
			get
			{
				return _Description;
			}
		}

		public string Version
		{
			get
			{
				return _Version;
			}
		}

		/// <summary>
		/// Built once and then cached. A version equal to one fixed literal skips decoding and uses
		/// a fixed key text.
		/// </summary>
		public PowerSoftKey Key
		{
			get
			{
				if(_Key==null)
				{
					if(_Version=="4.х Отладочная")
					{
						_Key=new PowerSoftKey("\\");
					}
					else
					{
						string DecodeStr=Decode(_KeyStr);
						_Key=new PowerSoftKey(DecodeStr);
					}
				}
				return _Key;
			}
		}

		/// <summary>
		/// The key is made of the raw 8 bytes of each date's OLE Automation value read through
		/// Encoding.Default, followed by the serial; its tail is then XORed with the description in
		/// reverse. For example, with 50 characters and a 10-character description, positions 49
		/// down to 40 take description characters 0 to 9. Key[i] matches s[i] only if
		/// Encoding.Default gives one byte per character. Empty input returns an empty string.
		/// </summary>
		private string Decode(string S)
		{
			string Res="";
			if(S=="")
			{
				return Res;
			}

			string s="";
			byte[] ba=BitConverter.GetBytes(_BuildDate.ToOADate());
			s=System.Text.Encoding.Default.GetString(ba);
			ba=BitConverter.GetBytes(_KeyExpireDate.ToOADate());
			s+=System.Text.Encoding.Default.GetString(ba)+_SerialNumber;
			byte[]Key=System.Text.Encoding.Default.GetBytes(s);
			for(int i=s.Length-1;i>Math.Max(1, s.Length-_Description.Length-1);i--)
			{
				Key[i]=(byte)((byte)s[i] ^ System.Text.Encoding.Default.GetBytes(new char[]{_Description[s.Length-i-1]})[0]);
			}

			CryptoEngine _CryptoEngine=new CryptoEngine(Key);
			_CryptoEngine.CryptedText=S;
			_CryptoEngine.Decrypt();
			Res=_CryptoEngine.InClearText;

			return Res;
		}

		public bool HaspProtected
		{
			get
			{
				return _HaspProtected;
			}
		}

		/// <summary>
		/// These arrays are allocated at fixed sizes and nothing in this class writes into them.
		/// The property returns the array itself, so every caller shares it.
		/// </summary>
		byte[] _HaspKey1=new byte[64];
		public byte[] HaspKey1
		{
			get
			{
				return _HaspKey1;
			}
		}
		byte[] _HaspKey2=new byte[8];
		public byte[] HaspKey2
		{
			get
			{
				return _HaspKey2;
			}
		}

		public INotifier NotifyIntf
		{
			get
			{
				return _NotifyIntf;
			}
		}

		bool _MinFuncs;
		public bool MinFuncs
		{
			get{
				return _MinFuncs;
			}
		}

		/// <summary>
		/// Odd-length input returns an empty string.
		/// </summary>
		private string HSConv(string S_)
		{
			string Res="";
			if(S_.Length % 2==1) return Res;
			Res=new string(HexToBin(S_));
			return Res;
		}

		/// <summary>
		/// Turns each pair of hex digits, in either case, into one byte and stops at the first pair
		/// that is not hex, leaving the later bytes zero. For example, "0A1F" gives 0x0A 0x1F, and
		/// "0AZZ" gives 0x0A 0x00. The bytes are then mapped to characters through
		/// Encoding.Default.
		/// </summary>
		private char[] HexToBin(string S_)
		{
			Hashtable HexChars=new Hashtable();
			HexChars['0']=(byte)0x0;
			HexChars['1']=(byte)0x1;
			HexChars['2']=(byte)0x2;
			HexChars['3']=(byte)0x3;
			HexChars['4']=(byte)0x4;
			HexChars['5']=(byte)0x5;
			HexChars['6']=(byte)0x6;
			HexChars['7']=(byte)0x7;
			HexChars['8']=(byte)0x8;
			HexChars['9']=(byte)0x9;
			HexChars['a']=(byte)0xA;
			HexChars['b']=(byte)0xB;
			HexChars['c']=(byte)0xC;
			HexChars['d']=(byte)0xD;
			HexChars['e']=(byte)0xE;
			HexChars['f']=(byte)0xF;
			HexChars['A']=(byte)0xA;
			HexChars['B']=(byte)0xB;
			HexChars['C']=(byte)0xC;
			HexChars['D']=(byte)0xD;
			HexChars['E']=(byte)0xE;
			HexChars['F']=(byte)0xF;
			byte[] Res=new byte[S_.Length/2];
			int L=S_.Length/2;

			int n=0;
			int r=0;
			while (true)
			{
				if(L==0) break;
				if((((S_[n]>='0' && S_[n]<='9') || (S_[n]>='a' && S_[n]<='f') || (S_[n]>='A' && S_[n]<='F'))) && (((S_[n+1]>='0' && S_[n+1]<='9') || (S_[n+1]>='a' && S_[n+1]<='f') || (S_[n+1]>='A' && S_[n+1]<='F'))))
				{
					Res[r++]=(byte)(((byte)HexChars[S_[n]]<<4)+(byte)HexChars[S_[n+1]]);
					n+=2;
					--L;
				}
				else{
					break;
				}
			}
			return System.Text.Encoding.Default.GetChars(Res);
		}

		/// <summary>
		/// Defaults are set first: a default build date, expiry 20 years from now, a new braced
		/// GUID as serial, and empty key text. Any exception while creating the COM object or
		/// reading it is caught, and fields assigned before the failure keep their new values.
		/// </summary>
		public PowerDistributeInfo()
		{
			_BuildDate=new DateTime();
			_KeyExpireDate=DateTime.Now.AddYears(20);
			_KeyStr="";
			_SerialNumber=System.Guid.NewGuid().ToString("B");
			_HaspProtected=false;
			try
			{
				_NotifyIntf=Activator.CreateInstance(Type.GetTypeFromCLSID(new System.Guid("D43E5E61-58D9-4F3E-BEFE-1269EE6D4C01"))) as INotifier;
				Array Par=_NotifyIntf.GetInfo() as Array;
				// Indexing starts at the lower bound because a COM array need not be zero-based.
				// The dates arrive as boxed decimals and must be unboxed as decimal before the
				// conversion to double.
				int Idx=Par.GetLowerBound(0);int Cnt=Par.GetUpperBound(0);
				_BuildDate=DateTime.FromOADate((double)(decimal)Par.GetValue(Idx));_KeyExpireDate=DateTime.FromOADate((double)(decimal)Par.GetValue(Idx+1));_SerialNumber=(string)Par.GetValue(Idx+2);_Description=(string)Par.GetValue(Idx+3);_KeyStr=HSConv((string)Par.GetValue(Idx+4));_Version=(string)Par.GetValue(Idx+5);_HaspProtected=false;
			}
			catch
			{
				_NotifyIntf=null;
			}
		}

	}
}
