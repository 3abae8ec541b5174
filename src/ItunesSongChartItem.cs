/*
 * Describes a song chart as a record with a string id, a display name, a category, a list of songs
 * and a tick timestamp, and holds a fixed static catalog of every chart the class offers. Callers
 * list the charts through GetCharts, which returns that shared catalog, and pick an entry to work
 * with. Clone turns an entry into a fresh instance whose Songs list starts empty, so songs added
 * to the copy stay off the shared entry. Count is computed from Songs and excluded from XML, while
 * the public read/write instance properties are the data an XmlSerializer would write.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace Music
{
	/// <summary>
	/// Each instance is one chart, and the static catalog is made of instances of this same class,
	/// so an entry can be returned as is or cloned. The object initializers in AllCharts use the
	/// implicit public parameterless constructor, which is also the constructor XmlSerializer needs
	/// to rebuild an instance from XML. The IChartItem members here are GetChartName, Clone and
	/// GetCharts, and each works only from the fields of this class and the static catalog.
	/// </summary>
	public class ItunesSongChartItem : IChartItem
	{
		/// <summary>
		/// Fixed catalog of charts, built once when the type is first used and shared by every
		/// caller. Entries are grouped by ChartCategory. A category with subcharts starts with its
		/// 'Category • All' entry and then lists the subcharts, named 'Category • Sub'. A category
		/// with a single entry, such as 'Opera', uses the category text alone as its name. The
		/// first entry is named just 'All', with 'All' as its category. Order follows this literal,
		/// not the numeric ids: '1122' Brazilian • All comes after '53' Instrumental. Being static,
		/// the catalog is not part of any serialized instance.
		/// </summary>
		public static readonly ItunesSongChartItem[] AllCharts = new ItunesSongChartItem[]
		{
			new() { ChartId = "34", ChartName = "All", ChartCategory = "All" },
			new() { ChartId = "2", ChartName = "Blues • All", ChartCategory = "Blues" },
			new() { ChartId = "1007", ChartName = "Blues • Chicago Blues", ChartCategory = "Blues" },
			new() { ChartId = "1009", ChartName = "Blues • Classic Blues", ChartCategory = "Blues" },
			new() { ChartId = "1010", ChartName = "Blues • Contemporary Blues", ChartCategory = "Blues" },
			new() { ChartId = "1011", ChartName = "Blues • Country Blues", ChartCategory = "Blues" },
			new() { ChartId = "1012", ChartName = "Blues • Delta Blues", ChartCategory = "Blues" },
			new() { ChartId = "1013", ChartName = "Blues • Electric Blues", ChartCategory = "Blues" },
			new() { ChartId = "1210", ChartName = "Blues • Acoustic Blues", ChartCategory = "Blues" },
			new() { ChartId = "3", ChartName = "Comedy • All", ChartCategory = "Comedy" },
			new() { ChartId = "1167", ChartName = "Comedy • Novelty", ChartCategory = "Comedy" },
			new() { ChartId = "1171", ChartName = "Comedy • Standup Comedy", ChartCategory = "Comedy" },
			new() { ChartId = "4", ChartName = "Children's Music • All", ChartCategory = "Children's Music" },
			new() { ChartId = "1014", ChartName = "Children's Music • Lullabies", ChartCategory = "Children's Music" },
			new() { ChartId = "1015", ChartName = "Children's Music • Sing-Along", ChartCategory = "Children's Music" },
			new() { ChartId = "1016", ChartName = "Children's Music • Stories", ChartCategory = "Children's Music" },
			new() { ChartId = "5", ChartName = "Classical • All", ChartCategory = "Classical" },
			new() { ChartId = "1017", ChartName = "Classical • Avant-Garde", ChartCategory = "Classical" },
			new() { ChartId = "1018", ChartName = "Classical • Baroque", ChartCategory = "Classical" },
			new() { ChartId = "1019", ChartName = "Classical • Chamber Music", ChartCategory = "Classical" },
			new() { ChartId = "1020", ChartName = "Classical • Chant", ChartCategory = "Classical" },
			new() { ChartId = "1021", ChartName = "Classical • Choral", ChartCategory = "Classical" },
			new() { ChartId = "1022", ChartName = "Classical • Classical Crossover", ChartCategory = "Classical" },
			new() { ChartId = "1023", ChartName = "Classical • Early Music", ChartCategory = "Classical" },
			new() { ChartId = "1024", ChartName = "Classical • Impressionist", ChartCategory = "Classical" },
			new() { ChartId = "1025", ChartName = "Classical • Medieval", ChartCategory = "Classical" },
			new() { ChartId = "1026", ChartName = "Classical • Minimalism", ChartCategory = "Classical" },
			new() { ChartId = "1027", ChartName = "Classical • Modern Composition", ChartCategory = "Classical" },
			new() { ChartId = "1028", ChartName = "Classical • Opera", ChartCategory = "Classical" },
			new() { ChartId = "1029", ChartName = "Classical • Orchestral", ChartCategory = "Classical" },
			new() { ChartId = "1030", ChartName = "Classical • Renaissance", ChartCategory = "Classical" },
			new() { ChartId = "1031", ChartName = "Classical • Romantic", ChartCategory = "Classical" },
			new() { ChartId = "1032", ChartName = "Classical • Wedding Music", ChartCategory = "Classical" },
			new() { ChartId = "1211", ChartName = "Classical • High Classical", ChartCategory = "Classical" },
			new() { ChartId = "6", ChartName = "Country • All", ChartCategory = "Country" },
			new() { ChartId = "1033", ChartName = "Country • Alternative Country", ChartCategory = "Country" },
			new() { ChartId = "1034", ChartName = "Country • Americana", ChartCategory = "Country" },
			new() { ChartId = "1035", ChartName = "Country • Bluegrass", ChartCategory = "Country" },
			new() { ChartId = "1036", ChartName = "Country • Contemporary Bluegrass", ChartCategory = "Country" },
			new() { ChartId = "1037", ChartName = "Country • Contemporary Country", ChartCategory = "Country" },
			new() { ChartId = "1038", ChartName = "Country • Country Gospel", ChartCategory = "Country" },
			new() { ChartId = "1039", ChartName = "Country • Honky Tonk", ChartCategory = "Country" },
			new() { ChartId = "1040", ChartName = "Country • Outlaw Country", ChartCategory = "Country" },
			new() { ChartId = "1041", ChartName = "Country • Traditional Bluegrass", ChartCategory = "Country" },
			new() { ChartId = "1042", ChartName = "Country • Traditional Country", ChartCategory = "Country" },
			new() { ChartId = "1043", ChartName = "Country • Urban Cowboy", ChartCategory = "Country" },
			new() { ChartId = "7", ChartName = "Electronic • All", ChartCategory = "Electronic" },
			new() { ChartId = "1056", ChartName = "Electronic • Ambient", ChartCategory = "Electronic" },
			new() { ChartId = "1057", ChartName = "Electronic • Downtempo", ChartCategory = "Electronic" },
			new() { ChartId = "1058", ChartName = "Electronic • Electronica", ChartCategory = "Electronic" },
			new() { ChartId = "1060", ChartName = "Electronic • IDM/Experimental", ChartCategory = "Electronic" },
			new() { ChartId = "1061", ChartName = "Electronic • Industrial", ChartCategory = "Electronic" },
			new() { ChartId = "8", ChartName = "Holiday • All", ChartCategory = "Holiday" },
			new() { ChartId = "1079", ChartName = "Holiday • Chanukah", ChartCategory = "Holiday" },
			new() { ChartId = "1080", ChartName = "Holiday • Christmas", ChartCategory = "Holiday" },
			new() { ChartId = "1081", ChartName = "Holiday • Christmas: Children's", ChartCategory = "Holiday" },
			new() { ChartId = "1082", ChartName = "Holiday • Christmas: Classic", ChartCategory = "Holiday" },
			new() { ChartId = "1083", ChartName = "Holiday • Christmas: Classical", ChartCategory = "Holiday" },
			new() { ChartId = "1084", ChartName = "Holiday • Christmas: Jazz", ChartCategory = "Holiday" },
			new() { ChartId = "1085", ChartName = "Holiday • Christmas: Modern", ChartCategory = "Holiday" },
			new() { ChartId = "1086", ChartName = "Holiday • Christmas: Pop", ChartCategory = "Holiday" },
			new() { ChartId = "1087", ChartName = "Holiday • Christmas: R&B", ChartCategory = "Holiday" },
			new() { ChartId = "1088", ChartName = "Holiday • Christmas: Religious", ChartCategory = "Holiday" },
			new() { ChartId = "1089", ChartName = "Holiday • Christmas: Rock", ChartCategory = "Holiday" },
			new() { ChartId = "1090", ChartName = "Holiday • Easter", ChartCategory = "Holiday" },
			new() { ChartId = "1091", ChartName = "Holiday • Halloween", ChartCategory = "Holiday" },
			new() { ChartId = "1092", ChartName = "Holiday • Holiday: Other", ChartCategory = "Holiday" },
			new() { ChartId = "1093", ChartName = "Holiday • Thanksgiving", ChartCategory = "Holiday" },
			new() { ChartId = "9", ChartName = "Opera", ChartCategory = "Opera" },
			new() { ChartId = "10", ChartName = "Singer/Songwriter • All", ChartCategory = "Singer/Songwriter" },
			new() { ChartId = "1062", ChartName = "Singer/Songwriter • Alternative Folk", ChartCategory = "Singer/Songwriter" },
			new() { ChartId = "1063", ChartName = "Singer/Songwriter • Contemporary Folk", ChartCategory = "Singer/Songwriter" },
			new() { ChartId = "1064", ChartName = "Singer/Songwriter • Contemporary Singer/Songwriter", ChartCategory = "Singer/Songwriter" },
			new() { ChartId = "1065", ChartName = "Singer/Songwriter • Folk-Rock", ChartCategory = "Singer/Songwriter" },
			new() { ChartId = "1066", ChartName = "Singer/Songwriter • New Acoustic", ChartCategory = "Singer/Songwriter" },
			new() { ChartId = "1067", ChartName = "Singer/Songwriter • Traditional Folk", ChartCategory = "Singer/Songwriter" },
			new() { ChartId = "11", ChartName = "Jazz • All", ChartCategory = "Jazz" },
			new() { ChartId = "1052", ChartName = "Jazz • Big Band", ChartCategory = "Jazz" },
			new() { ChartId = "1106", ChartName = "Jazz • Avant-Garde Jazz", ChartCategory = "Jazz" },
			new() { ChartId = "1107", ChartName = "Jazz • Contemporary Jazz", ChartCategory = "Jazz" },
			new() { ChartId = "1108", ChartName = "Jazz • Crossover Jazz", ChartCategory = "Jazz" },
			new() { ChartId = "1109", ChartName = "Jazz • Dixieland", ChartCategory = "Jazz" },
			new() { ChartId = "1110", ChartName = "Jazz • Fusion", ChartCategory = "Jazz" },
			new() { ChartId = "1111", ChartName = "Jazz • Latin Jazz", ChartCategory = "Jazz" },
			new() { ChartId = "1112", ChartName = "Jazz • Mainstream Jazz", ChartCategory = "Jazz" },
			new() { ChartId = "1113", ChartName = "Jazz • Ragtime", ChartCategory = "Jazz" },
			new() { ChartId = "1114", ChartName = "Jazz • Smooth Jazz", ChartCategory = "Jazz" },
			new() { ChartId = "1207", ChartName = "Jazz • Hard Bop", ChartCategory = "Jazz" },
			new() { ChartId = "1208", ChartName = "Jazz • Trad Jazz", ChartCategory = "Jazz" },
			new() { ChartId = "1209", ChartName = "Jazz • Cool", ChartCategory = "Jazz" },
			new() { ChartId = "12", ChartName = "Latino • All", ChartCategory = "Latino" },
			new() { ChartId = "1115", ChartName = "Latino • Latin Jazz", ChartCategory = "Latino" },
			new() { ChartId = "1116", ChartName = "Latino • Contemporary Latin", ChartCategory = "Latino" },
			new() { ChartId = "1117", ChartName = "Latino • Pop Latino", ChartCategory = "Latino" },
			new() { ChartId = "1118", ChartName = "Latino • Raíces", ChartCategory = "Latino" },
			new() { ChartId = "1119", ChartName = "Latino • Reggaeton y Hip-Hop", ChartCategory = "Latino" },
			new() { ChartId = "1120", ChartName = "Latino • Baladas y Boleros", ChartCategory = "Latino" },
			new() { ChartId = "1121", ChartName = "Latino • Alternativo & Rock Latino", ChartCategory = "Latino" },
			new() { ChartId = "1123", ChartName = "Latino • Regional Mexicano", ChartCategory = "Latino" },
			new() { ChartId = "1124", ChartName = "Latino • Salsa y Tropical", ChartCategory = "Latino" },
			new() { ChartId = "13", ChartName = "New Age • All", ChartCategory = "New Age" },
			new() { ChartId = "1125", ChartName = "New Age • Environmental", ChartCategory = "New Age" },
			new() { ChartId = "1126", ChartName = "New Age • Healing", ChartCategory = "New Age" },
			new() { ChartId = "1127", ChartName = "New Age • Meditation", ChartCategory = "New Age" },
			new() { ChartId = "1128", ChartName = "New Age • Nature", ChartCategory = "New Age" },
			new() { ChartId = "1129", ChartName = "New Age • Relaxation", ChartCategory = "New Age" },
			new() { ChartId = "1130", ChartName = "New Age • Travel", ChartCategory = "New Age" },
			new() { ChartId = "14", ChartName = "Pop • All", ChartCategory = "Pop" },
			new() { ChartId = "1131", ChartName = "Pop • Adult Contemporary", ChartCategory = "Pop" },
			new() { ChartId = "1132", ChartName = "Pop • Britpop", ChartCategory = "Pop" },
			new() { ChartId = "1133", ChartName = "Pop • Pop/Rock", ChartCategory = "Pop" },
			new() { ChartId = "1134", ChartName = "Pop • Soft Rock", ChartCategory = "Pop" },
			new() { ChartId = "1135", ChartName = "Pop • Teen Pop", ChartCategory = "Pop" },
			new() { ChartId = "15", ChartName = "R&B/Soul • All", ChartCategory = "R&B/Soul" },
			new() { ChartId = "1136", ChartName = "R&B/Soul • Contemporary R&B", ChartCategory = "R&B/Soul" },
			new() { ChartId = "1137", ChartName = "R&B/Soul • Disco", ChartCategory = "R&B/Soul" },
			new() { ChartId = "1138", ChartName = "R&B/Soul • Doo Wop", ChartCategory = "R&B/Soul" },
			new() { ChartId = "1139", ChartName = "R&B/Soul • Funk", ChartCategory = "R&B/Soul" },
			new() { ChartId = "1140", ChartName = "R&B/Soul • Motown", ChartCategory = "R&B/Soul" },
			new() { ChartId = "1141", ChartName = "R&B/Soul • Neo-Soul", ChartCategory = "R&B/Soul" },
			new() { ChartId = "1142", ChartName = "R&B/Soul • Quiet Storm", ChartCategory = "R&B/Soul" },
			new() { ChartId = "1143", ChartName = "R&B/Soul • Soul", ChartCategory = "R&B/Soul" },
			new() { ChartId = "16", ChartName = "Soundtrack • All", ChartCategory = "Soundtrack" },
			new() { ChartId = "1165", ChartName = "Soundtrack • Foreign Cinema", ChartCategory = "Soundtrack" },
			new() { ChartId = "1166", ChartName = "Soundtrack • Musicals", ChartCategory = "Soundtrack" },
			new() { ChartId = "1168", ChartName = "Soundtrack • Original Score", ChartCategory = "Soundtrack" },
			new() { ChartId = "1169", ChartName = "Soundtrack • Soundtrack", ChartCategory = "Soundtrack" },
			new() { ChartId = "1172", ChartName = "Soundtrack • TV Soundtrack", ChartCategory = "Soundtrack" },
			new() { ChartId = "17", ChartName = "Dance • All", ChartCategory = "Dance" },
			new() { ChartId = "1044", ChartName = "Dance • Breakbeat", ChartCategory = "Dance" },
			new() { ChartId = "1045", ChartName = "Dance • Exercise", ChartCategory = "Dance" },
			new() { ChartId = "1046", ChartName = "Dance • Garage", ChartCategory = "Dance" },
			new() { ChartId = "1047", ChartName = "Dance • Hardcore", ChartCategory = "Dance" },
			new() { ChartId = "1048", ChartName = "Dance • House", ChartCategory = "Dance" },
			new() { ChartId = "1049", ChartName = "Dance • Jungle/Drum'n'bass", ChartCategory = "Dance" },
			new() { ChartId = "1050", ChartName = "Dance • Techno", ChartCategory = "Dance" },
			new() { ChartId = "1051", ChartName = "Dance • Trance", ChartCategory = "Dance" },
			new() { ChartId = "18", ChartName = "Hip-Hop/Rap • All", ChartCategory = "Hip-Hop/Rap" },
			new() { ChartId = "1068", ChartName = "Hip-Hop/Rap • Alternative Rap", ChartCategory = "Hip-Hop/Rap" },
			new() { ChartId = "1069", ChartName = "Hip-Hop/Rap • Dirty South", ChartCategory = "Hip-Hop/Rap" },
			new() { ChartId = "1070", ChartName = "Hip-Hop/Rap • East Coast Rap", ChartCategory = "Hip-Hop/Rap" },
			new() { ChartId = "1071", ChartName = "Hip-Hop/Rap • Gangsta Rap", ChartCategory = "Hip-Hop/Rap" },
			new() { ChartId = "1072", ChartName = "Hip-Hop/Rap • Hardcore Rap", ChartCategory = "Hip-Hop/Rap" },
			new() { ChartId = "1073", ChartName = "Hip-Hop/Rap • Hip-Hop", ChartCategory = "Hip-Hop/Rap" },
			new() { ChartId = "1074", ChartName = "Hip-Hop/Rap • Latin Rap", ChartCategory = "Hip-Hop/Rap" },
			new() { ChartId = "1075", ChartName = "Hip-Hop/Rap • Old School Rap", ChartCategory = "Hip-Hop/Rap" },
			new() { ChartId = "1076", ChartName = "Hip-Hop/Rap • Rap", ChartCategory = "Hip-Hop/Rap" },
			new() { ChartId = "1077", ChartName = "Hip-Hop/Rap • Underground Rap", ChartCategory = "Hip-Hop/Rap" },
			new() { ChartId = "1078", ChartName = "Hip-Hop/Rap • West Coast Rap", ChartCategory = "Hip-Hop/Rap" },
			new() { ChartId = "19", ChartName = "World • All", ChartCategory = "World" },
			new() { ChartId = "1177", ChartName = "World • Afro-Beat", ChartCategory = "World" },
			new() { ChartId = "1178", ChartName = "World • Afro-Pop", ChartCategory = "World" },
			new() { ChartId = "1179", ChartName = "World • Cajun", ChartCategory = "World" },
			new() { ChartId = "1180", ChartName = "World • Celtic", ChartCategory = "World" },
			new() { ChartId = "1181", ChartName = "World • Celtic Folk", ChartCategory = "World" },
			new() { ChartId = "1182", ChartName = "World • Contemporary Celtic", ChartCategory = "World" },
			new() { ChartId = "1184", ChartName = "World • Drinking Songs", ChartCategory = "World" },
			new() { ChartId = "1185", ChartName = "World • Indian Pop", ChartCategory = "World" },
			new() { ChartId = "1186", ChartName = "World • Japanese Pop", ChartCategory = "World" },
			new() { ChartId = "1187", ChartName = "World • Klezmer", ChartCategory = "World" },
			new() { ChartId = "1188", ChartName = "World • Polka", ChartCategory = "World" },
			new() { ChartId = "1189", ChartName = "World • Traditional Celtic", ChartCategory = "World" },
			new() { ChartId = "1190", ChartName = "World • Worldbeat", ChartCategory = "World" },
			new() { ChartId = "1191", ChartName = "World • Zydeco", ChartCategory = "World" },
			new() { ChartId = "1195", ChartName = "World • Caribbean", ChartCategory = "World" },
			new() { ChartId = "1196", ChartName = "World • South America", ChartCategory = "World" },
			new() { ChartId = "1197", ChartName = "World • Middle East", ChartCategory = "World" },
			new() { ChartId = "1198", ChartName = "World • North America", ChartCategory = "World" },
			new() { ChartId = "1199", ChartName = "World • Hawaii", ChartCategory = "World" },
			new() { ChartId = "1200", ChartName = "World • Australia", ChartCategory = "World" },
			new() { ChartId = "1201", ChartName = "World • Japan", ChartCategory = "World" },
			new() { ChartId = "1202", ChartName = "World • France", ChartCategory = "World" },
			new() { ChartId = "1203", ChartName = "World • Africa", ChartCategory = "World" },
			new() { ChartId = "1204", ChartName = "World • Asia", ChartCategory = "World" },
			new() { ChartId = "1205", ChartName = "World • Europe", ChartCategory = "World" },
			new() { ChartId = "1206", ChartName = "World • South Africa", ChartCategory = "World" },
			new() { ChartId = "20", ChartName = "Alternative • All", ChartCategory = "Alternative" },
			new() { ChartId = "1001", ChartName = "Alternative • College Rock", ChartCategory = "Alternative" },
			new() { ChartId = "1002", ChartName = "Alternative • Goth Rock", ChartCategory = "Alternative" },
			new() { ChartId = "1003", ChartName = "Alternative • Grunge", ChartCategory = "Alternative" },
			new() { ChartId = "1004", ChartName = "Alternative • Indie Rock", ChartCategory = "Alternative" },
			new() { ChartId = "1005", ChartName = "Alternative • New Wave", ChartCategory = "Alternative" },
			new() { ChartId = "1006", ChartName = "Alternative • Punk", ChartCategory = "Alternative" },
			new() { ChartId = "21", ChartName = "Rock • All", ChartCategory = "Rock" },
			new() { ChartId = "1144", ChartName = "Rock • Adult Alternative", ChartCategory = "Rock" },
			new() { ChartId = "1145", ChartName = "Rock • American Trad Rock", ChartCategory = "Rock" },
			new() { ChartId = "1146", ChartName = "Rock • Arena Rock", ChartCategory = "Rock" },
			new() { ChartId = "1147", ChartName = "Rock • Blues-Rock", ChartCategory = "Rock" },
			new() { ChartId = "1148", ChartName = "Rock • British Invasion", ChartCategory = "Rock" },
			new() { ChartId = "1149", ChartName = "Rock • Death Metal/Black Metal", ChartCategory = "Rock" },
			new() { ChartId = "1150", ChartName = "Rock • Glam Rock", ChartCategory = "Rock" },
			new() { ChartId = "1151", ChartName = "Rock • Hair Metal", ChartCategory = "Rock" },
			new() { ChartId = "1152", ChartName = "Rock • Hard Rock", ChartCategory = "Rock" },
			new() { ChartId = "1153", ChartName = "Rock • Metal", ChartCategory = "Rock" },
			new() { ChartId = "1154", ChartName = "Rock • Jam Bands", ChartCategory = "Rock" },
			new() { ChartId = "1155", ChartName = "Rock • Prog-Rock/Art Rock", ChartCategory = "Rock" },
			new() { ChartId = "1156", ChartName = "Rock • Psychedelic", ChartCategory = "Rock" },
			new() { ChartId = "1157", ChartName = "Rock • Rock & Roll", ChartCategory = "Rock" },
			new() { ChartId = "1158", ChartName = "Rock • Rockabilly", ChartCategory = "Rock" },
			new() { ChartId = "1159", ChartName = "Rock • Roots Rock", ChartCategory = "Rock" },
			new() { ChartId = "1160", ChartName = "Rock • Singer/Songwriter", ChartCategory = "Rock" },
			new() { ChartId = "1161", ChartName = "Rock • Southern Rock", ChartCategory = "Rock" },
			new() { ChartId = "1162", ChartName = "Rock • Surf", ChartCategory = "Rock" },
			new() { ChartId = "1163", ChartName = "Rock • Tex-Mex", ChartCategory = "Rock" },
			new() { ChartId = "22", ChartName = "Christian & Gospel • All", ChartCategory = "Christian & Gospel" },
			new() { ChartId = "1094", ChartName = "Christian & Gospel • CCM", ChartCategory = "Christian & Gospel" },
			new() { ChartId = "1095", ChartName = "Christian & Gospel • Christian Metal", ChartCategory = "Christian & Gospel" },
			new() { ChartId = "1096", ChartName = "Christian & Gospel • Christian Pop", ChartCategory = "Christian & Gospel" },
			new() { ChartId = "1097", ChartName = "Christian & Gospel • Christian Rap", ChartCategory = "Christian & Gospel" },
			new() { ChartId = "1098", ChartName = "Christian & Gospel • Christian Rock", ChartCategory = "Christian & Gospel" },
			new() { ChartId = "1099", ChartName = "Christian & Gospel • Classic Christian", ChartCategory = "Christian & Gospel" },
			new() { ChartId = "1100", ChartName = "Christian & Gospel • Contemporary Gospel", ChartCategory = "Christian & Gospel" },
			new() { ChartId = "1101", ChartName = "Christian & Gospel • Gospel", ChartCategory = "Christian & Gospel" },
			new() { ChartId = "1103", ChartName = "Christian & Gospel • Praise & Worship", ChartCategory = "Christian & Gospel" },
			new() { ChartId = "1104", ChartName = "Christian & Gospel • Southern Gospel", ChartCategory = "Christian & Gospel" },
			new() { ChartId = "1105", ChartName = "Christian & Gospel • Traditional Gospel", ChartCategory = "Christian & Gospel" },
			new() { ChartId = "23", ChartName = "Vocal • All", ChartCategory = "Vocal" },
			new() { ChartId = "1173", ChartName = "Vocal • Standards", ChartCategory = "Vocal" },
			new() { ChartId = "1174", ChartName = "Vocal • Traditional Pop", ChartCategory = "Vocal" },
			new() { ChartId = "1175", ChartName = "Vocal • Vocal Jazz", ChartCategory = "Vocal" },
			new() { ChartId = "1176", ChartName = "Vocal • Vocal Pop", ChartCategory = "Vocal" },
			new() { ChartId = "24", ChartName = "Reggae • All", ChartCategory = "Reggae" },
			new() { ChartId = "1183", ChartName = "Reggae • Dancehall", ChartCategory = "Reggae" },
			new() { ChartId = "1192", ChartName = "Reggae • Roots Reggae", ChartCategory = "Reggae" },
			new() { ChartId = "1193", ChartName = "Reggae • Dub", ChartCategory = "Reggae" },
			new() { ChartId = "1194", ChartName = "Reggae • Ska", ChartCategory = "Reggae" },
			new() { ChartId = "25", ChartName = "Easy Listening • All", ChartCategory = "Easy Listening" },
			new() { ChartId = "1053", ChartName = "Easy Listening • Bop", ChartCategory = "Easy Listening" },
			new() { ChartId = "1054", ChartName = "Easy Listening • Lounge", ChartCategory = "Easy Listening" },
			new() { ChartId = "1055", ChartName = "Easy Listening • Swing", ChartCategory = "Easy Listening" },
			new() { ChartId = "27", ChartName = "J-Pop", ChartCategory = "J-Pop" },
			new() { ChartId = "28", ChartName = "Enka", ChartCategory = "Enka" },
			new() { ChartId = "29", ChartName = "Anime", ChartCategory = "Anime" },
			new() { ChartId = "30", ChartName = "Kayokyoku", ChartCategory = "Kayokyoku" },
			new() { ChartId = "50", ChartName = "Fitness & Workout", ChartCategory = "Fitness & Workout" },
			new() { ChartId = "51", ChartName = "K-Pop", ChartCategory = "K-Pop" },
			new() { ChartId = "52", ChartName = "Karaoke", ChartCategory = "Karaoke" },
			new() { ChartId = "53", ChartName = "Instrumental", ChartCategory = "Instrumental" },
			new() { ChartId = "1122", ChartName = "Brazilian • All", ChartCategory = "Brazilian" },
			new() { ChartId = "1220", ChartName = "Brazilian • Axé", ChartCategory = "Brazilian" },
			new() { ChartId = "1221", ChartName = "Brazilian • Bossa Nova", ChartCategory = "Brazilian" },
			new() { ChartId = "1222", ChartName = "Brazilian • Choro", ChartCategory = "Brazilian" },
			new() { ChartId = "1223", ChartName = "Brazilian • Forró", ChartCategory = "Brazilian" },
			new() { ChartId = "1224", ChartName = "Brazilian • Frevo", ChartCategory = "Brazilian" },
			new() { ChartId = "1225", ChartName = "Brazilian • MPB", ChartCategory = "Brazilian" },
			new() { ChartId = "1226", ChartName = "Brazilian • Pagode", ChartCategory = "Brazilian" },
			new() { ChartId = "1227", ChartName = "Brazilian • Samba", ChartCategory = "Brazilian" },
			new() { ChartId = "1228", ChartName = "Brazilian • Sertanejo", ChartCategory = "Brazilian" },
			new() { ChartId = "1229", ChartName = "Brazilian • Baile Funk", ChartCategory = "Brazilian" },
			new() { ChartId = "50000061", ChartName = "Spoken Word", ChartCategory = "Spoken Word" },
			new() { ChartId = "50000063", ChartName = "Disney", ChartCategory = "Disney" },
			new() { ChartId = "50000064", ChartName = "French Pop", ChartCategory = "French Pop" },
			new() { ChartId = "50000066", ChartName = "German Pop", ChartCategory = "German Pop" },
			new() { ChartId = "50000068", ChartName = "German Folk", ChartCategory = "German Folk" },
		};

		/// <summary>
		/// Songs belonging to this chart. The initializer gives every new instance its own empty
		/// list, including catalog entries and clones, so Count can be read without a null check.
		/// Because the setter is public, a caller can replace the list. Assigning null would make
		/// Count throw NullReferenceException on its next read. Catalog entries start with no
		/// songs, and nothing in this class adds any.
		/// </summary>
		public List<ItunesSongChartSongItem> Songs { get; set; } = new();

		/// <summary>
		/// The identifier is held as a string, so equality is an ordinal text match: '34' and '034'
		/// count as different ids. Catalog ids vary in length, from '2' up to '50000061', so
		/// sorting them as text does not give numeric order. For example, '1007' sorts before '2',
		/// and '50000061' sorts before '53'. Code that needs numeric order must parse the ids
		/// first.
		/// </summary>
		public string ChartId { get; set; }

        /// <summary>
        /// This is the display text that GetChartName returns. In catalog entries whose category
        /// has subcharts, the name is the ChartCategory text, then ' • ', then the subchart label.
        /// Splitting a catalog name on ' • ' therefore gives back the category and the subchart
        /// label; for example, 'Holiday • Christmas: Jazz' splits into 'Holiday' and 'Christmas:
        /// Jazz'. Names in single-entry categories contain no separator.
        /// </summary>
        public string ChartName { get; set; }

		/// <summary>
		/// Grouping key shared by all entries of one category. For example, 'Jazz • All', 'Jazz •
		/// Big Band' and 'Jazz • Cool' all carry 'Jazz', even though their ids ('11', '1052',
		/// '1209') do not form one numeric range. Subchart labels can repeat across categories:
		/// 'Latin Jazz' appears under both Jazz and Latino. Only the category and the full name
		/// tell such entries apart.
		/// </summary>
		public string ChartCategory { get; set; }

		/// <summary>
		/// Timestamp stored as a raw DateTime tick count, in 100-nanosecond units from the start of
		/// DateTime's range, which lets it serialize as a plain number. One second is 10,000,000
		/// ticks, so two values taken a minute apart differ by 600,000,000. new DateTime(value,
		/// DateTimeKind.Utc) turns the count back into a date. Nothing in this class sets the
		/// value, so catalog entries and clones hold 0, which maps to DateTime.MinValue.
		/// </summary>
		public long LastUpdateTimeUtcTicks { get; set; }

		/// <summary>
		/// Computed from Songs on each read rather than stored, so it cannot fall out of step with
		/// the list. XmlIgnore keeps XmlSerializer from writing it. After reading, it reports
		/// however many songs the Songs list holds. A chart with no songs gives 0.
		/// </summary>
		[XmlIgnore]
		public int Count => Songs.Count;

		/// <summary>
		/// Returns the stored display name unchanged, such as 'Jazz • Smooth Jazz' for the entry
		/// with id '1114'. If ChartName was never set on an instance, for example one built with
		/// only a ChartId, the method returns null.
		/// </summary>
		public string GetChartName()
		{
			return ChartName;
		}

		/// <summary>
		/// Copies only the three identifying strings. The copy gets its own new empty Songs list
		/// and a LastUpdateTimeUtcTicks of 0. Filling or timestamping the copy therefore leaves the
		/// source unchanged, even when the source is a shared catalog entry. Songs already on the
		/// source are not copied. The return type is IChartItem, so a caller must cast back to
		/// ItunesSongChartItem to reach Songs.
		/// </summary>
		public IChartItem Clone()
		{
			// Example: cloning the 'Rock • Surf' entry produces ChartId '1162', ChartName 'Rock •
			// Surf', ChartCategory 'Rock', Count 0, and a timestamp of 0. Properties not listed
			// here keep their initial values.
			return new ItunesSongChartItem()
			{
				ChartId = ChartId,
				ChartName = ChartName,
				ChartCategory = ChartCategory,
			};
		}

		/// <summary>
		/// Returns the whole static catalog no matter which instance it is called on, so an empty
		/// instance created only to reach this method is enough. The array converts to
		/// ICollection&lt;IChartItem&gt; through array covariance. Because an array has a fixed
		/// size, calling Add, Remove or Clear on the result throws NotSupportedException. Every
		/// call hands out the same entry objects, so a change a caller makes to one is seen by
		/// every later caller.
		/// </summary>
		public async Task<ICollection<IChartItem>> GetCharts()
		{
			// Awaiting a task that has already completed adds no delay. The method therefore runs
			// synchronously, and the task it returns is already finished when the caller gets it.
			// No thread switch or I/O takes place.
			await Task.CompletedTask;

			// No copy is made: the caller receives the static array itself, so it shows any change
			// made earlier to its entries. The result is never empty, because the literal has
			// entries and the readonly field cannot be reassigned. Callers that want to attach
			// songs should Clone an entry rather than change it in place.
			return AllCharts;
		}
	}
}
