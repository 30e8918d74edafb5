/*
 * Holds a fixed table of unit groups and looks units up in it. Each unit has a display name, a
 * padded short name and a factor relative to its group's unit with factor 1. Groups sit in the
 * same order as mgType, so GetMeasureByKoeff and GetMeasureByName take a group's position as its
 * number, while GetMeasureGroup matches on the Type field. A lookup that finds nothing returns a
 * default struct, which IsEmpty detects.
 */
using System;

namespace MSSQLDrvDotNet
{
	class MeasuresNames
	{
		/// <summary>
		/// DivKoeff is how many of the group's factor-1 unit one of this unit equals. For example,
		/// in Time the minute entry is 60 and the hour entry is 60*60 = 3600.
		/// </summary>
		public struct Measure
		{
			public string	Name;
			public string	ShortName;
			public double	DivKoeff;

			public Measure(string Name, string ShortName, double DivKoeff)
			{
				this.Name		= Name;
				this.ShortName	= ShortName;
				this.DivKoeff	= DivKoeff;
			}

			/// <summary>
			/// True only for the default value, which has null names and DivKoeff 0, and which
			/// Array.Find returns on a miss. Constructed entries are not empty as long as DivKoeff
			/// is nonzero, even when their names are empty.
			/// </summary>
			public bool IsEmpty { get { return Equals(new Measure()); } }
		};

		public struct MeasureGroup
		{
			public mgType	Type;
			public string	Name;
			public Measure[]Measures;

			public MeasureGroup(mgType Type, string Name, Measure[] Measures)
			{
				this.Type		= Type;
				this.Name		= Name;
				this.Measures	= Measures;
			}

			/// <summary>
			/// True for the default group that Array.Find returns on a miss. The table's None entry
			/// has a name and a unit array, so it does not count as empty.
			/// </summary>
			public bool IsEmpty { get { return Equals(new MeasureGroup()); } }
		}

		/// <summary>
		/// Keep this order identical to mgType, because lookups index by position. Within a group
		/// every lookup takes the first match, so repeated factors resolve to the earlier entry:
		/// two Pressure entries share 9.80665e4, and two Power entries share 1.0. A name repeated
		/// in two groups is tried in the earlier group first.
		/// </summary>
		static MeasureGroup[] MeasureGroups = new MeasureGroup[]
		{
			new MeasureGroup(mgType.None,			"Нет", new Measure[]{
				new Measure("Нет", "!   ", 1)
			}),
			new MeasureGroup(mgType.Everywhere,		"Счетный", new Measure[]{
				new Measure("", "", 1)
			}),
			new MeasureGroup(mgType.Energy,			"Энергия",  new Measure[]{
				new Measure("Дж", "  Дж", 1),
				new Measure("КДж", " КДж", 1000),
				new Measure("МДж", " МДж", 1000000),
				new Measure("ГДж", " ГДж", 1000000*1000.0),
				new Measure("Кал"," Кал",4.1868),
				new Measure("ККал","ККал",4.1868*1000.0),
				new Measure("МКал","МКал",4.1868*1000000.0),
				new Measure("ГКал","ГКал",4.1868*1000000.0*1000.0),
				new Measure("Втч",  " Втч", 60.0*60.0),
				new Measure("КВтч", "КВтч", 60.0*60.0 * 1000),
				new Measure("МВтч", "МВтч", 60.0*60.0 * 1000000),
				new Measure("ГВтч", "ГВтч", 60.0*60.0 * 1000000*1000.0),
				new Measure("Варч", "Варч", 60.0*60.0),
				new Measure("КВарч", "КВрч", 60.0*60.0 * 1000),
				new Measure("МВарч", "МВрч", 60.0*60.0 * 1000000),
				new Measure("ГВарч", "ГВрч", 60.0*60.0 * 1000000*1000.0)
			}),
			new MeasureGroup(mgType.Volume,			"Объем",  new Measure[]{
				new Measure("куб.м", "  м3", 1),
				new Measure("л", "   л", 1.0/1000)
			}),
			new MeasureGroup(mgType.Weight,			"Масса",  new Measure[]{
				new Measure("кг", "  кг", 1),
				new Measure("т", "   т", 1000),
			}),
			new MeasureGroup(mgType.Temperature,	"Температура",  new Measure[]{
				new Measure("град. С", "   С", 1),
			}),
			new MeasureGroup(mgType.Discharge,		"Расход",  new Measure[]{
				new Measure("куб.м/c", "м3/c", 1),
				new Measure("куб.м/ч", "м3/ч", 0.00027778),
				new Measure("л/ч",  " л/ч", 2.7778e-07),
				new Measure("т/ч", " т/ч", 0.00027778),
				new Measure("кг/ч", "кг/ч", 2.7778e-07),
				new Measure("т/с",  " т/с", 1.0),
				new Measure("кг/с", "кг/с", 0.001),
				new Measure("ГКал/ч", "Гк/ч", 1.0),
				new Measure("ГДж/ч", "ГДж/ч", 1.0/4.1868),
				new Measure("кг/мин", "кг/мин", 2.7778e-07*60.0),
				new Measure("л/мин", "л/мин", 2.7778e-07*60.0),
			}),
			new MeasureGroup(mgType.Pressure,		"Давление",  new Measure[]{
				new Measure("Па", "  Па", 1.0),
				new Measure("кПа", " кПа", 1000.0),
				new Measure("МПа", " МПа", 1000000.0),
				new Measure("атм.", " атм", 9.80665e4),
				new Measure("кг/см2", "к/с2", 9.80665e4),
				new Measure("Bar", " Bar", 100000.0),
			}),
			new MeasureGroup(mgType.Power,			"Мощность",  new Measure[]{
				new Measure("Вт", "  Вт", 1.0),
				new Measure("КВт", " КВт", 1000.0),
				new Measure("МВт", " МВт", 1000000.0),
				new Measure("ГВт", " ГВт", 1000000*1000.0),
				new Measure("Bар", " Bар", 1.0),
				new Measure("кВар", "кВар", 1000.0),
				new Measure("МВар", "МВар", 1000000.0),
				new Measure("ГВар", "ГВар", 1000000*1000.0),
				new Measure("ВА", "ВА", 1.0),
				new Measure("кВА", "кВА", 1000.0),
				new Measure("МВА", "МВА", 1000000.0),
				new Measure("ГВА", "ГВА", 1000000*1000.0),
				new Measure("ГДж/ч", "ГДж/ч", 1000000*1000.0/(60.0*60.0)),
			}),
			new MeasureGroup(mgType.Density,		"Плотность",  new Measure[]{
				new Measure("кг/куб.м", "к/м3", 1.0),
				new Measure("т/куб.м", "",    1000),
			}),
			new MeasureGroup(mgType.Current,		"Ток",  new Measure[]{
				new Measure("А", "А",  1),
				new Measure("кА", "кА", 1000),
				new Measure("мА", "мА", 0.001),
				new Measure("мкА", "мкА", 1e-6),
			}),
			new MeasureGroup(mgType.Voltage,		"Напряжение",  new Measure[]{
				new Measure("В", "В",  1.0),
				new Measure("кВ", "кВ", 1000.0),
				new Measure("мВ", "мВ", 0.001),
			}),
			new MeasureGroup(mgType.EnergyLoss,		"Энергия потерь",  new Measure[]{
				new Measure("A^2*ч", "A2ч",  1.0),
			}),
			new MeasureGroup(mgType.Frequency,		"Частота",  new Measure[]{
				new Measure("Гц", "Гц", 1.0),
				new Measure("кГц", "кГц", 1000.0),
				new Measure("МГц", "МГц", 1000.0*1000.0),
			}),
			new MeasureGroup(mgType.Time,			"Время",  new Measure[]{
				new Measure("сек", "сек", 1.0),
				new Measure("мин", "мин", 60.0),
				new Measure("час", "час", 60.0*60.0),
				new Measure("сут", "сут", 60.0*60.0*24),
			}),
			new MeasureGroup(mgType.HeatOfCombustion,"Уд.об.тепл.сгорания",  new Measure[]{
				new Measure("Дж/куб.м", "Дж/куб.м", 1.0),
				new Measure("кДж/куб.м", "кДж/куб.м", 1000.0),
				new Measure("МДж/куб.м", "МДж/куб.м", 1000.0*1000.0),
				new Measure("ГДж/куб.м", "ГДж/куб.м", 1000.0*1000.0*1000.0),
				new Measure("кал/куб.м", "кал/куб.м", 4.1868),
				new Measure("ккал/куб.м", "ккал/куб.м", 4.1868*1000.0),
				new Measure("Мкал/куб.м", "Мкал/куб.м", 4.1868*1000.0*1000.0),
				new Measure("Гкал/куб.м", "Гкал/куб.м", 4.1868*1000.0*1000.0*1000.0),
			}),
			new MeasureGroup(mgType.Amplification,	"Усиление",  new Measure[]{
				new Measure("dB", "dB", 1.0),
			}),
			new MeasureGroup(mgType.MixedMeasures,	"Смешанные",  new Measure[]{
				new Measure("кВт/кВар", "кВт/кВар", 1),
			}),
			new MeasureGroup(mgType.Enthalphy,		"Энтальпия",  new Measure[]{
				new Measure("кДж/кг", "кДж/кг", 1),
				new Measure("Дж/кг", "Дж/кг", 1e-3),
			}),
		};

		/// <summary>
		/// The implicit values run from 0 to 18 in declaration order and must line up with the
		/// positions in MeasureGroups.
		/// </summary>
		public enum mgType
		{
			None,
			Everywhere,
			Energy,
			Volume,
			Weight,
			Temperature,
			Discharge,
			Pressure,
			Power,
			Density,
			Current,
			Voltage,
			EnergyLoss,
			Frequency,
			Time,
			HeatOfCombustion,
			Amplification,
			MixedMeasures,
			Enthalphy,
		};


		/// <summary>
		/// Returns the first unit in group AGroup whose factor equals AKoeff exactly and, when
		/// AName is non-empty, whose Name equals it too. An index past the table throws
		/// IndexOutOfRangeException. A factor that differs from the table value even in its last
		/// bits does not match, and a miss returns the default Measure.
		/// </summary>
		public static MeasuresNames.Measure GetMeasureByKoeff(byte AGroup, string AName, double AKoeff)
		{
			return Array.Find(MeasureGroups[AGroup].Measures, 
				(Measure m) => { return m.DivKoeff==AKoeff && ( AName=="" || AName==m.Name ); }
			);
		}

		/// <summary>
		/// Returns the first unit whose Name contains AName, or whose ShortName contains it when
		/// AShort is set. Because this is a containment test, order decides: the plain pascal name
		/// is also inside the kilo and mega pascal names, and it wins only because it is listed
		/// first. An empty AName matches the first unit.
		/// </summary>
		public static MeasuresNames.Measure GetMeasureByName(byte AGroup, string AName, bool AShort)
		{
			return Array.Find(MeasureGroups[AGroup].Measures,
				(Measure m) => { return m.Name.IndexOf(AName)!=-1 || (AShort && m.ShortName.IndexOf(AName)!=-1); }
			);
		}

		/// <summary>
		/// Finds a unit named exactly Name in any group and divides its factor by Koef. It then
		/// looks in that same group for a unit whose factor equals the quotient within one
		/// billionth of it. On success, Type packs the matched index shifted left by 8 plus the
		/// group index, and Num is the named unit's index. On failure, both ref values are left
		/// unchanged.
		/// </summary>
		public static bool FindMeasure(string Name, double Koef, ref int Type, ref int Num)
		{
			double DKoef;
			double DKoef2;

			for (int c=0; c<MeasureGroups.Length; c++) {
				int c2;
				for (c2=0; c2<MeasureGroups[c].Measures.Length; c2++) {
					if (Name != MeasureGroups[c].Measures[c2].Name) continue;
					// Example: the kilojoule entry is Energy group 2, index 1, factor 1000. With
					// Koef 1000 the quotient is 1, which matches index 0, so Type = 2 and Num = 1.
					// With Koef 1 the quotient is 1000, which matches index 1, so Type = 256 + 2 =
					// 258.
					DKoef = MeasureGroups[c].Measures[c2].DivKoeff/Koef;
					// A negative Koef makes the tolerance negative, so nothing matches. A Koef of
					// 0 makes both values infinite, the skip test is then false, and index 0 is
					// taken.
					DKoef2 = DKoef / 1000000000;
					for (int c3=0; c3<MeasureGroups[c].Measures.Length; c3++) {
						if (Math.Abs(DKoef - MeasureGroups[c].Measures[c3].DivKoeff) > DKoef2) continue;
						Type = ((c3<<8)+c);
						Num = c2;
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Matches on Type rather than on position, so it does not depend on table order. A value
		/// outside mgType yields an empty group.
		/// </summary>
		public static MeasureGroup GetMeasureGroup(mgType Type)
		{
			return Array.Find(MeasureGroups, (MeasureGroup mg) => mg.Type == Type);
		}

	}
}
