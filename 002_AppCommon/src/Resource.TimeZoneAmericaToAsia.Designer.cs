namespace AppCommon {
    public partial class Resource {
        
        public static string TimeZone2_America_Antigua {
            get {
                return ResourceManager.GetString("TimeZone2_America_Antigua", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_Araguaina {
            get {
                return ResourceManager.GetString("TimeZone2_America_Araguaina", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_Argentina_Buenos_Aires {
            get {
                return ResourceManager.GetString("TimeZone2_America_Argentina_Buenos_Aires", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_Argentina_Catamarca {
            get {
                return ResourceManager.GetString("TimeZone2_America_Argentina_Catamarca", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_Argentina_Cordoba {
            get {
                return ResourceManager.GetString("TimeZone2_America_Argentina_Cordoba", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_Argentina_Jujuy {
            get {
                return ResourceManager.GetString("TimeZone2_America_Argentina_Jujuy", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_Argentina_La_Rioja {
            get {
                return ResourceManager.GetString("TimeZone2_America_Argentina_La_Rioja", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_Argentina_Mendoza {
            get {
                return ResourceManager.GetString("TimeZone2_America_Argentina_Mendoza", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_Argentina_Rio_Gallegos {
            get {
                return ResourceManager.GetString("TimeZone2_America_Argentina_Rio_Gallegos", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_Argentina_Salta {
            get {
                return ResourceManager.GetString("TimeZone2_America_Argentina_Salta", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_Argentina_San_Juan {
            get {
                return ResourceManager.GetString("TimeZone2_America_Argentina_San_Juan", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_Argentina_San_Luis {
            get {
                return ResourceManager.GetString("TimeZone2_America_Argentina_San_Luis", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_Argentina_Tucuman {
            get {
                return ResourceManager.GetString("TimeZone2_America_Argentina_Tucuman", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_Argentina_Ushuaia {
            get {
                return ResourceManager.GetString("TimeZone2_America_Argentina_Ushuaia", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_Aruba {
            get {
                return ResourceManager.GetString("TimeZone2_America_Aruba", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_Asuncion {
            get {
                return ResourceManager.GetString("TimeZone2_America_Asuncion", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_Atikokan {
            get {
                return ResourceManager.GetString("TimeZone2_America_Atikokan", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_Bahia {
            get {
                return ResourceManager.GetString("TimeZone2_America_Bahia", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_Bahia_Banderas {
            get {
                return ResourceManager.GetString("TimeZone2_America_Bahia_Banderas", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_Barbados {
            get {
                return ResourceManager.GetString("TimeZone2_America_Barbados", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_Belem {
            get {
                return ResourceManager.GetString("TimeZone2_America_Belem", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_Belize {
            get {
                return ResourceManager.GetString("TimeZone2_America_Belize", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_Blanc_Sablon {
            get {
                return ResourceManager.GetString("TimeZone2_America_Blanc_Sablon", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_Boa_Vista {
            get {
                return ResourceManager.GetString("TimeZone2_America_Boa_Vista", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_Bogota {
            get {
                return ResourceManager.GetString("TimeZone2_America_Bogota", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_Boise {
            get {
                return ResourceManager.GetString("TimeZone2_America_Boise", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_Cambridge_Bay {
            get {
                return ResourceManager.GetString("TimeZone2_America_Cambridge_Bay", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_Campo_Grande {
            get {
                return ResourceManager.GetString("TimeZone2_America_Campo_Grande", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_Cancun {
            get {
                return ResourceManager.GetString("TimeZone2_America_Cancun", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_Caracas {
            get {
                return ResourceManager.GetString("TimeZone2_America_Caracas", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_Cayenne {
            get {
                return ResourceManager.GetString("TimeZone2_America_Cayenne", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_Cayman {
            get {
                return ResourceManager.GetString("TimeZone2_America_Cayman", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_Chicago {
            get {
                return ResourceManager.GetString("TimeZone2_America_Chicago", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_Chihuahua {
            get {
                return ResourceManager.GetString("TimeZone2_America_Chihuahua", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_Costa_Rica {
            get {
                return ResourceManager.GetString("TimeZone2_America_Costa_Rica", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_Creston {
            get {
                return ResourceManager.GetString("TimeZone2_America_Creston", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_Cuiaba {
            get {
                return ResourceManager.GetString("TimeZone2_America_Cuiaba", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_Curacao {
            get {
                return ResourceManager.GetString("TimeZone2_America_Curacao", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_Danmarkshavn {
            get {
                return ResourceManager.GetString("TimeZone2_America_Danmarkshavn", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_Dawson {
            get {
                return ResourceManager.GetString("TimeZone2_America_Dawson", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_Dawson_Creek {
            get {
                return ResourceManager.GetString("TimeZone2_America_Dawson_Creek", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_Denver {
            get {
                return ResourceManager.GetString("TimeZone2_America_Denver", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_Detroit {
            get {
                return ResourceManager.GetString("TimeZone2_America_Detroit", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_Dominica {
            get {
                return ResourceManager.GetString("TimeZone2_America_Dominica", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_Edmonton {
            get {
                return ResourceManager.GetString("TimeZone2_America_Edmonton", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_Eirunepe {
            get {
                return ResourceManager.GetString("TimeZone2_America_Eirunepe", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_El_Salvador {
            get {
                return ResourceManager.GetString("TimeZone2_America_El_Salvador", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_Fort_Nelson {
            get {
                return ResourceManager.GetString("TimeZone2_America_Fort_Nelson", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_Fortaleza {
            get {
                return ResourceManager.GetString("TimeZone2_America_Fortaleza", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_Glace_Bay {
            get {
                return ResourceManager.GetString("TimeZone2_America_Glace_Bay", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_Godthab {
            get {
                return ResourceManager.GetString("TimeZone2_America_Godthab", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_Goose_Bay {
            get {
                return ResourceManager.GetString("TimeZone2_America_Goose_Bay", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_Grand_Turk {
            get {
                return ResourceManager.GetString("TimeZone2_America_Grand_Turk", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_Grenada {
            get {
                return ResourceManager.GetString("TimeZone2_America_Grenada", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_Guadeloupe {
            get {
                return ResourceManager.GetString("TimeZone2_America_Guadeloupe", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_Guatemala {
            get {
                return ResourceManager.GetString("TimeZone2_America_Guatemala", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_Guayaquil {
            get {
                return ResourceManager.GetString("TimeZone2_America_Guayaquil", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_Guyana {
            get {
                return ResourceManager.GetString("TimeZone2_America_Guyana", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_Halifax {
            get {
                return ResourceManager.GetString("TimeZone2_America_Halifax", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_Havana {
            get {
                return ResourceManager.GetString("TimeZone2_America_Havana", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_Hermosillo {
            get {
                return ResourceManager.GetString("TimeZone2_America_Hermosillo", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_Indiana_Indianapolis {
            get {
                return ResourceManager.GetString("TimeZone2_America_Indiana_Indianapolis", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_Indiana_Knox {
            get {
                return ResourceManager.GetString("TimeZone2_America_Indiana_Knox", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_Indiana_Marengo {
            get {
                return ResourceManager.GetString("TimeZone2_America_Indiana_Marengo", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_Indiana_Petersburg {
            get {
                return ResourceManager.GetString("TimeZone2_America_Indiana_Petersburg", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_Indiana_Tell_City {
            get {
                return ResourceManager.GetString("TimeZone2_America_Indiana_Tell_City", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_Indiana_Vevay {
            get {
                return ResourceManager.GetString("TimeZone2_America_Indiana_Vevay", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_Indiana_Vincennes {
            get {
                return ResourceManager.GetString("TimeZone2_America_Indiana_Vincennes", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_Indiana_Winamac {
            get {
                return ResourceManager.GetString("TimeZone2_America_Indiana_Winamac", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_Inuvik {
            get {
                return ResourceManager.GetString("TimeZone2_America_Inuvik", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_Iqaluit {
            get {
                return ResourceManager.GetString("TimeZone2_America_Iqaluit", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_Jamaica {
            get {
                return ResourceManager.GetString("TimeZone2_America_Jamaica", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_Juneau {
            get {
                return ResourceManager.GetString("TimeZone2_America_Juneau", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_Kentucky_Louisville {
            get {
                return ResourceManager.GetString("TimeZone2_America_Kentucky_Louisville", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_Kentucky_Monticello {
            get {
                return ResourceManager.GetString("TimeZone2_America_Kentucky_Monticello", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_Kralendijk {
            get {
                return ResourceManager.GetString("TimeZone2_America_Kralendijk", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_La_Paz {
            get {
                return ResourceManager.GetString("TimeZone2_America_La_Paz", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_Lima {
            get {
                return ResourceManager.GetString("TimeZone2_America_Lima", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_Los_Angeles {
            get {
                return ResourceManager.GetString("TimeZone2_America_Los_Angeles", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_Lower_Princes {
            get {
                return ResourceManager.GetString("TimeZone2_America_Lower_Princes", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_Maceio {
            get {
                return ResourceManager.GetString("TimeZone2_America_Maceio", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_Managua {
            get {
                return ResourceManager.GetString("TimeZone2_America_Managua", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_Manaus {
            get {
                return ResourceManager.GetString("TimeZone2_America_Manaus", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_Marigot {
            get {
                return ResourceManager.GetString("TimeZone2_America_Marigot", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_Martinique {
            get {
                return ResourceManager.GetString("TimeZone2_America_Martinique", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_Matamoros {
            get {
                return ResourceManager.GetString("TimeZone2_America_Matamoros", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_Mazatlan {
            get {
                return ResourceManager.GetString("TimeZone2_America_Mazatlan", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_Menominee {
            get {
                return ResourceManager.GetString("TimeZone2_America_Menominee", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_Merida {
            get {
                return ResourceManager.GetString("TimeZone2_America_Merida", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_Metlakatla {
            get {
                return ResourceManager.GetString("TimeZone2_America_Metlakatla", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_Mexico_City {
            get {
                return ResourceManager.GetString("TimeZone2_America_Mexico_City", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_Miquelon {
            get {
                return ResourceManager.GetString("TimeZone2_America_Miquelon", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_Moncton {
            get {
                return ResourceManager.GetString("TimeZone2_America_Moncton", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_Monterrey {
            get {
                return ResourceManager.GetString("TimeZone2_America_Monterrey", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_Montevideo {
            get {
                return ResourceManager.GetString("TimeZone2_America_Montevideo", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_Montserrat {
            get {
                return ResourceManager.GetString("TimeZone2_America_Montserrat", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_Nassau {
            get {
                return ResourceManager.GetString("TimeZone2_America_Nassau", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_New_York {
            get {
                return ResourceManager.GetString("TimeZone2_America_New_York", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_Nipigon {
            get {
                return ResourceManager.GetString("TimeZone2_America_Nipigon", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_Nome {
            get {
                return ResourceManager.GetString("TimeZone2_America_Nome", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_Noronha {
            get {
                return ResourceManager.GetString("TimeZone2_America_Noronha", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_North_Dakota_Beulah {
            get {
                return ResourceManager.GetString("TimeZone2_America_North_Dakota_Beulah", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_North_Dakota_Center {
            get {
                return ResourceManager.GetString("TimeZone2_America_North_Dakota_Center", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_North_Dakota_New_Salem {
            get {
                return ResourceManager.GetString("TimeZone2_America_North_Dakota_New_Salem", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_Ojinaga {
            get {
                return ResourceManager.GetString("TimeZone2_America_Ojinaga", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_Panama {
            get {
                return ResourceManager.GetString("TimeZone2_America_Panama", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_Pangnirtung {
            get {
                return ResourceManager.GetString("TimeZone2_America_Pangnirtung", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_Paramaribo {
            get {
                return ResourceManager.GetString("TimeZone2_America_Paramaribo", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_Phoenix {
            get {
                return ResourceManager.GetString("TimeZone2_America_Phoenix", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_Port_au_Prince {
            get {
                return ResourceManager.GetString("TimeZone2_America_Port_au_Prince", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_Port_of_Spain {
            get {
                return ResourceManager.GetString("TimeZone2_America_Port_of_Spain", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_Porto_Velho {
            get {
                return ResourceManager.GetString("TimeZone2_America_Porto_Velho", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_Puerto_Rico {
            get {
                return ResourceManager.GetString("TimeZone2_America_Puerto_Rico", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_Rainy_River {
            get {
                return ResourceManager.GetString("TimeZone2_America_Rainy_River", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_Rankin_Inlet {
            get {
                return ResourceManager.GetString("TimeZone2_America_Rankin_Inlet", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_Recife {
            get {
                return ResourceManager.GetString("TimeZone2_America_Recife", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_Regina {
            get {
                return ResourceManager.GetString("TimeZone2_America_Regina", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_Resolute {
            get {
                return ResourceManager.GetString("TimeZone2_America_Resolute", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_Rio_Branco {
            get {
                return ResourceManager.GetString("TimeZone2_America_Rio_Branco", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_Santarem {
            get {
                return ResourceManager.GetString("TimeZone2_America_Santarem", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_Santiago {
            get {
                return ResourceManager.GetString("TimeZone2_America_Santiago", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_Santo_Domingo {
            get {
                return ResourceManager.GetString("TimeZone2_America_Santo_Domingo", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_Sao_Paulo {
            get {
                return ResourceManager.GetString("TimeZone2_America_Sao_Paulo", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_Scoresbysund {
            get {
                return ResourceManager.GetString("TimeZone2_America_Scoresbysund", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_Sitka {
            get {
                return ResourceManager.GetString("TimeZone2_America_Sitka", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_St_Barthelemy {
            get {
                return ResourceManager.GetString("TimeZone2_America_St_Barthelemy", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_St_Johns {
            get {
                return ResourceManager.GetString("TimeZone2_America_St_Johns", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_St_Kitts {
            get {
                return ResourceManager.GetString("TimeZone2_America_St_Kitts", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_St_Lucia {
            get {
                return ResourceManager.GetString("TimeZone2_America_St_Lucia", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_St_Thomas {
            get {
                return ResourceManager.GetString("TimeZone2_America_St_Thomas", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_St_Vincent {
            get {
                return ResourceManager.GetString("TimeZone2_America_St_Vincent", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_Swift_Current {
            get {
                return ResourceManager.GetString("TimeZone2_America_Swift_Current", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_Tegucigalpa {
            get {
                return ResourceManager.GetString("TimeZone2_America_Tegucigalpa", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_Thule {
            get {
                return ResourceManager.GetString("TimeZone2_America_Thule", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_Thunder_Bay {
            get {
                return ResourceManager.GetString("TimeZone2_America_Thunder_Bay", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_Tijuana {
            get {
                return ResourceManager.GetString("TimeZone2_America_Tijuana", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_Toronto {
            get {
                return ResourceManager.GetString("TimeZone2_America_Toronto", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_Tortola {
            get {
                return ResourceManager.GetString("TimeZone2_America_Tortola", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_Vancouver {
            get {
                return ResourceManager.GetString("TimeZone2_America_Vancouver", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_Whitehorse {
            get {
                return ResourceManager.GetString("TimeZone2_America_Whitehorse", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_Winnipeg {
            get {
                return ResourceManager.GetString("TimeZone2_America_Winnipeg", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_Yakutat {
            get {
                return ResourceManager.GetString("TimeZone2_America_Yakutat", resourceCulture);
            }
        }
        
        public static string TimeZone2_America_Yellowknife {
            get {
                return ResourceManager.GetString("TimeZone2_America_Yellowknife", resourceCulture);
            }
        }
        
        public static string TimeZone2_Antarctica_Casey {
            get {
                return ResourceManager.GetString("TimeZone2_Antarctica_Casey", resourceCulture);
            }
        }
        
        public static string TimeZone2_Antarctica_Davis {
            get {
                return ResourceManager.GetString("TimeZone2_Antarctica_Davis", resourceCulture);
            }
        }
        
        public static string TimeZone2_Antarctica_DumontDUrville {
            get {
                return ResourceManager.GetString("TimeZone2_Antarctica_DumontDUrville", resourceCulture);
            }
        }
        
        public static string TimeZone2_Antarctica_Macquarie {
            get {
                return ResourceManager.GetString("TimeZone2_Antarctica_Macquarie", resourceCulture);
            }
        }
        
        public static string TimeZone2_Antarctica_Mawson {
            get {
                return ResourceManager.GetString("TimeZone2_Antarctica_Mawson", resourceCulture);
            }
        }
        
        public static string TimeZone2_Antarctica_McMurdo {
            get {
                return ResourceManager.GetString("TimeZone2_Antarctica_McMurdo", resourceCulture);
            }
        }
        
        public static string TimeZone2_Antarctica_Palmer {
            get {
                return ResourceManager.GetString("TimeZone2_Antarctica_Palmer", resourceCulture);
            }
        }
        
        public static string TimeZone2_Antarctica_Rothera {
            get {
                return ResourceManager.GetString("TimeZone2_Antarctica_Rothera", resourceCulture);
            }
        }
        
        public static string TimeZone2_Antarctica_Syowa {
            get {
                return ResourceManager.GetString("TimeZone2_Antarctica_Syowa", resourceCulture);
            }
        }
        
        public static string TimeZone2_Antarctica_Troll {
            get {
                return ResourceManager.GetString("TimeZone2_Antarctica_Troll", resourceCulture);
            }
        }
        
        public static string TimeZone2_Antarctica_Vostok {
            get {
                return ResourceManager.GetString("TimeZone2_Antarctica_Vostok", resourceCulture);
            }
        }
        
        public static string TimeZone2_Arctic_Longyearbyen {
            get {
                return ResourceManager.GetString("TimeZone2_Arctic_Longyearbyen", resourceCulture);
            }
        }
        
        public static string TimeZone2_Asia_Aden {
            get {
                return ResourceManager.GetString("TimeZone2_Asia_Aden", resourceCulture);
            }
        }
        
        public static string TimeZone2_Asia_Almaty {
            get {
                return ResourceManager.GetString("TimeZone2_Asia_Almaty", resourceCulture);
            }
        }
        
        public static string TimeZone2_Asia_Amman {
            get {
                return ResourceManager.GetString("TimeZone2_Asia_Amman", resourceCulture);
            }
        }
        
        public static string TimeZone2_Asia_Anadyr {
            get {
                return ResourceManager.GetString("TimeZone2_Asia_Anadyr", resourceCulture);
            }
        }
        
        public static string TimeZone2_Asia_Aqtau {
            get {
                return ResourceManager.GetString("TimeZone2_Asia_Aqtau", resourceCulture);
            }
        }
        
        public static string TimeZone2_Asia_Aqtobe {
            get {
                return ResourceManager.GetString("TimeZone2_Asia_Aqtobe", resourceCulture);
            }
        }
        
        public static string TimeZone2_Asia_Ashgabat {
            get {
                return ResourceManager.GetString("TimeZone2_Asia_Ashgabat", resourceCulture);
            }
        }
        
        public static string TimeZone2_Asia_Baghdad {
            get {
                return ResourceManager.GetString("TimeZone2_Asia_Baghdad", resourceCulture);
            }
        }
        
        public static string TimeZone2_Asia_Bahrain {
            get {
                return ResourceManager.GetString("TimeZone2_Asia_Bahrain", resourceCulture);
            }
        }
        
        public static string TimeZone2_Asia_Baku {
            get {
                return ResourceManager.GetString("TimeZone2_Asia_Baku", resourceCulture);
            }
        }
        
        public static string TimeZone2_Asia_Bangkok {
            get {
                return ResourceManager.GetString("TimeZone2_Asia_Bangkok", resourceCulture);
            }
        }
        
        public static string TimeZone2_Asia_Beirut {
            get {
                return ResourceManager.GetString("TimeZone2_Asia_Beirut", resourceCulture);
            }
        }
        
        public static string TimeZone2_Asia_Bishkek {
            get {
                return ResourceManager.GetString("TimeZone2_Asia_Bishkek", resourceCulture);
            }
        }
        
        public static string TimeZone2_Asia_Brunei {
            get {
                return ResourceManager.GetString("TimeZone2_Asia_Brunei", resourceCulture);
            }
        }
        
        public static string TimeZone2_Asia_Chita {
            get {
                return ResourceManager.GetString("TimeZone2_Asia_Chita", resourceCulture);
            }
        }
        
        public static string TimeZone2_Asia_Choibalsan {
            get {
                return ResourceManager.GetString("TimeZone2_Asia_Choibalsan", resourceCulture);
            }
        }
        
        public static string TimeZone2_Asia_Colombo {
            get {
                return ResourceManager.GetString("TimeZone2_Asia_Colombo", resourceCulture);
            }
        }
        
        public static string TimeZone2_Asia_Damascus {
            get {
                return ResourceManager.GetString("TimeZone2_Asia_Damascus", resourceCulture);
            }
        }
        
        public static string TimeZone2_Asia_Dhaka {
            get {
                return ResourceManager.GetString("TimeZone2_Asia_Dhaka", resourceCulture);
            }
        }
        
        public static string TimeZone2_Asia_Dili {
            get {
                return ResourceManager.GetString("TimeZone2_Asia_Dili", resourceCulture);
            }
        }
        
        public static string TimeZone2_Asia_Dubai {
            get {
                return ResourceManager.GetString("TimeZone2_Asia_Dubai", resourceCulture);
            }
        }
        
        public static string TimeZone2_Asia_Dushanbe {
            get {
                return ResourceManager.GetString("TimeZone2_Asia_Dushanbe", resourceCulture);
            }
        }
        
        public static string TimeZone2_Asia_Gaza {
            get {
                return ResourceManager.GetString("TimeZone2_Asia_Gaza", resourceCulture);
            }
        }
        
        public static string TimeZone2_Asia_Hebron {
            get {
                return ResourceManager.GetString("TimeZone2_Asia_Hebron", resourceCulture);
            }
        }
        
        public static string TimeZone2_Asia_Ho_Chi_Minh {
            get {
                return ResourceManager.GetString("TimeZone2_Asia_Ho_Chi_Minh", resourceCulture);
            }
        }
        
        public static string TimeZone2_Asia_Hong_Kong {
            get {
                return ResourceManager.GetString("TimeZone2_Asia_Hong_Kong", resourceCulture);
            }
        }
        
        public static string TimeZone2_Asia_Hovd {
            get {
                return ResourceManager.GetString("TimeZone2_Asia_Hovd", resourceCulture);
            }
        }
        
        public static string TimeZone2_Asia_Irkutsk {
            get {
                return ResourceManager.GetString("TimeZone2_Asia_Irkutsk", resourceCulture);
            }
        }
        
        public static string TimeZone2_Asia_Jakarta {
            get {
                return ResourceManager.GetString("TimeZone2_Asia_Jakarta", resourceCulture);
            }
        }
        
        public static string TimeZone2_Asia_Jayapura {
            get {
                return ResourceManager.GetString("TimeZone2_Asia_Jayapura", resourceCulture);
            }
        }
        
        public static string TimeZone2_Asia_Jerusalem {
            get {
                return ResourceManager.GetString("TimeZone2_Asia_Jerusalem", resourceCulture);
            }
        }
        
        public static string TimeZone2_Asia_Kabul {
            get {
                return ResourceManager.GetString("TimeZone2_Asia_Kabul", resourceCulture);
            }
        }
        
        public static string TimeZone2_Asia_Kamchatka {
            get {
                return ResourceManager.GetString("TimeZone2_Asia_Kamchatka", resourceCulture);
            }
        }
        
        public static string TimeZone2_Asia_Karachi {
            get {
                return ResourceManager.GetString("TimeZone2_Asia_Karachi", resourceCulture);
            }
        }
        
        public static string TimeZone2_Asia_Kathmandu {
            get {
                return ResourceManager.GetString("TimeZone2_Asia_Kathmandu", resourceCulture);
            }
        }
        
        public static string TimeZone2_Asia_Khandyga {
            get {
                return ResourceManager.GetString("TimeZone2_Asia_Khandyga", resourceCulture);
            }
        }
    }
}
