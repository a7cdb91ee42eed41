/*
 * Defines the JSON messages the program exchanges and turns text back into them. Each class
 * derives from Message and sets its own Kod number in its constructor. Handler.GetJson serializes
 * a message with all its public members, Kod included. Handler.GetMessage reads Kod first and then
 * deserializes the whole text as the class for that code. The codes 1 to 23 each map to exactly
 * one class, so a new message type needs both a constructor that sets an unused Kod and a matching
 * case in GetMessage. VersionData and PromoDataInfo are not messages and travel only as array
 * elements inside DataUpdate and PromoShopResponse.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DataSobot
{
    /// <summary>
    /// Base of every message, holding only the type code that Handler.GetMessage dispatches on.
    /// </summary>
    public class Message
    {
        /// <summary>
        /// Has a public setter, so a Kod present in the JSON overwrites the value set by the
        /// constructor during deserialization.
        /// </summary>
        public int Kod { get; set; }
    }


    public class Authorization : Message
    {
        public Authorization() { Kod = 1; }
        public string HWID { get; set; }
        public string Version { get; set; }
        public string RefId { get; set; }
        public int AddValue { get; set; }
    }
    /// <summary>
    /// Carries the same members as Authorization under a different code. The base constructor runs
    /// first and sets Kod to 1, then this one sets it to 15, so new Authorization2() ends with Kod
    /// 15.
    /// </summary>
    public class Authorization2 : Authorization
    {
        public Authorization2() { Kod = 15; }
    }

    public class AuthorizationResponse : Message
    {
        public AuthorizationResponse() { Kod = 3; }
        public bool ActualVersion { get; set; }
        /// <summary>
        /// Newtonsoft writes a TimeSpan as a string such as "1.02:00:00" (one day, two hours) and
        /// reads that form back.
        /// </summary>
        public TimeSpan TimeLicens { get; set; }
        public string LicensID { get; set; }
        public  int TypeLicens { get; set; }
        public string S { get; set; }

    }


    public class BagReport : Message
    {
        public BagReport() { Kod = 7; }
        public string Message { get; set; }
        public string NameUser { get; set; }
        public string Email { get; set; }
        public string Icq { get; set; }
        public string skype { get; set; }
        public string Version { get; set; }
        public int IdPath { get; set; }
        public bool IsAlert { get; set; }
        public DateTime Date { get; set; }
        public bool IsCheced { get; set; }
        public int ID { get; set; }
    }
    public class BagReportResponse : Message
    {
        public BagReportResponse() { Kod = 8; }
        public bool IsGood { get; set; }
        public string ErrorMessage { get; set; }

    }


    public class BanInfo : Message
    {
        public BanInfo() { Kod = 23; }
        public string UserAgent { get; set; }
        public string Login { get; set; }
        public string IdAccount { get; set; }
        public string Message { get; set; }
    }


    public class DataNotificationUser : Message
    {
        public DataNotificationUser() { Kod = 12; }
        public string Licens { get; set; }
        public string HWID { get; set; }

    }

    public class DataNotificationUserResponse : Message
    {
        /// <summary>
        /// A public field rather than a property, which Newtonsoft still serializes and fills by
        /// default.
        /// </summary>
        public string[] Urls;
        public DataNotificationUserResponse() { Kod = 13; }
    }


    public class DataUpdate : Message
    {
        public DataUpdate() { Kod = 9; }
        public bool IsActual { get; set; }
        public VersionData[] Versions { get; set; }
    }
    /// <summary>
    /// A plain payload type with no Kod, so GetMessage can never return it directly.
    /// </summary>
    public class VersionData
    {
        public string Version { get; set; }
        public string Url { get; set; }
        public string Nitice { get; set; }
        public DateTime ReleseDate { get; set; }
    }


    public class DeactivateLicense : Message
    {
        public DeactivateLicense() { Kod = 5; }
        public string LicensId { get; set; }
        public string HWID { get; set; }

    }
    public class DeactivateLicensResponse : Message
    {
        public DeactivateLicensResponse() { Kod = 6; }
        public bool Succes { get; set; }
        public string ErrorMessage { get; set; }
        public string LicensId { get; set; }
    }


    public class GetDataCountAccount : Message
    {
        public GetDataCountAccount() { Kod = 10; }
        public string HWID { get; set; }
        /// <summary>
        /// Here AddValue is a string, while Authorization and License hold an int under the same
        /// name, so JSON for one cannot feed the other unchanged.
        /// </summary>
        public string AddValue { get; set; }
    }
    public class GetDataCountAccountResponse : Message
    {
        public GetDataCountAccountResponse() { Kod = 11; }
        public int Count { get; set; }
        public bool Succes { get; set; }
        public string ErrorMessage { get; set; }
    }


    public class Handler
    {
        /// <summary>
        /// Turns received JSON text into the concrete message class. It returns the result typed as
        /// Message, so callers check the runtime type or Kod to reach the specific members.
        /// </summary>
        public static Message GetMessage(string tx)
        {
            // Parses the text once only to read Kod, then hands the original text to JsonConvert
            // in the chosen case. This means the text is parsed twice, and malformed JSON already
            // fails here.
            var obj = JObject.Parse(tx);
            int kod = (int)obj["Kod"];

            // Each case must name the class whose constructor sets the same Kod. GetJson followed
            // by GetMessage then gives back the same type; for example, a BanInfo written with Kod
            // 23 is read back through case 23 as a BanInfo.
            switch (kod)
            {
                case 1:
                    return JsonConvert.DeserializeObject<Authorization>(tx);
                case 2:
                    return JsonConvert.DeserializeObject<License>(tx);
                case 3:
                    return JsonConvert.DeserializeObject<AuthorizationResponse>(tx);
                case 4:
                    return JsonConvert.DeserializeObject<LicensResponse>(tx);
                case 5:
                    return JsonConvert.DeserializeObject<DeactivateLicense>(tx);
                case 6:
                    return JsonConvert.DeserializeObject<DeactivateLicensResponse>(tx);
                case 7:
                    return JsonConvert.DeserializeObject<BagReport>(tx);
                case 8:
                    return JsonConvert.DeserializeObject<BagReportResponse>(tx);
                case 9:
                    return JsonConvert.DeserializeObject<DataUpdate>(tx);
                case 10:
                    return JsonConvert.DeserializeObject<GetDataCountAccount>(tx);
                case 11:
                    return JsonConvert.DeserializeObject<GetDataCountAccountResponse>(tx);
                case 12:
                    return JsonConvert.DeserializeObject<DataNotificationUser>(tx);
                case 13:
                    return JsonConvert.DeserializeObject<DataNotificationUserResponse>(tx);
                case 14:
                    return JsonConvert.DeserializeObject<LicensInfo>(tx);
                case 15:
                    return JsonConvert.DeserializeObject<Authorization2>(tx);
                case 16:
                    return JsonConvert.DeserializeObject<UserAgent>(tx);
                case 17:
                    return JsonConvert.DeserializeObject<UserAgentResponse>(tx);
                case 18:
                    return JsonConvert.DeserializeObject<Statistic>(tx);
                case 19:
                    return JsonConvert.DeserializeObject<StatusRequest>(tx);
                case 20:
                    return JsonConvert.DeserializeObject<PromoShopData>(tx);
                case 21:
                    return JsonConvert.DeserializeObject<PromoShopResponse>(tx);
                case 22:
                    return JsonConvert.DeserializeObject<VKApi>(tx);
                case 23:
                    return JsonConvert.DeserializeObject<BanInfo>(tx);
                // Any code outside 1 to 23, such as 0 or 24, ends here. The exception message
                // holds the unknown code and the full received text.
                default: throw new Exception("Не известный тип данных. " + Environment.NewLine + kod + Environment.NewLine + tx);
            }
        }
        /// <summary>
        /// Serializes the message as its runtime type, so subclass members and Kod are written, not
        /// just the base class.
        /// </summary>
        public static string GetJson(Message ms)
        {
            return JsonConvert.SerializeObject(ms);
        }
    }

    public class License : Message
    {
        public License() { Kod = 2; }
        public string LicensId { get; set; }
        public string HWID { get; set; }
        public string RefId { get; set; }
        public string GA { get; set; }
        public int AddValue { get; set; }
        public string Version { get; set; }
    }


    /// <summary>
    /// Same members as License under code 14. Its constructor runs after License's, replacing Kod 2
    /// with 14.
    /// </summary>
    public class LicensInfo : License
    {
        public LicensInfo() { Kod = 14; }
    }

    public class LicensResponse : Message
    {
        public LicensResponse() { Kod = 4; }
        public bool Succes { get; set; }
        public string ErrorMessage { get; set; }
        public string LicensId { get; set; }
        public TimeSpan StopLicensTime { get; set; }
        public int TypeLIcens { get; set; }
    }


    public class PromoShopData : Message
    {
        /// <summary>
        /// Has no members of its own, so the message is just its Kod.
        /// </summary>
        public PromoShopData() { Kod = 20; }
    }

    /// <summary>
    /// Array element of PromoShopResponse and not a Message itself.
    /// </summary>
    public class PromoDataInfo
    {
        public string Header { get; set; }
        public string Text { get; set; }
        public string Url { get; set; }
        public string ImageUrl { get; set; }
    }

    public class PromoShopResponse : Message
    {
        public PromoShopResponse() { Kod = 21; }
        public PromoDataInfo[] PromoDatas { get; set; }
    }


    public class Statistic : Message
    {
        public Statistic() { Kod = 18; }
        public string IDAccount { get; set; }

        public string[] MissionsName { get; set; }
        public string Act { get; set; }
        public int TypeAccoutn { get; set; }
    }


    public class StatusRequest: Message
    {
        public StatusRequest() { Kod = 19; }
        public bool IsSuccess { get; set; }
        public string ErrorMessage { get; set; }
    }


    public class UserAgent :Message
    {
        public UserAgent() { Kod = 16; }
        public int Count { get; set; }
		public string Licens { get; set; }
		public string HWID { get; set; }
		public string AddValue { get; set; }
		public string Version { get; set; }
	}
	public class UserAgentResponse :Message
    {
        public UserAgentResponse() { Kod = 17; }
        public string[] UserAgents { get; set; }
    }


    /// <summary>
    /// Parameters and ResponseJson are plain strings. Any JSON inside them is carried as escaped
    /// text, and GetMessage does not parse it.
    /// </summary>
    public class VKApi : Message
    {
        public VKApi() { Kod = 22; }
        public string MethodName { get; set; }
        public string Parameters { get; set; }
        public string ResponseJson { get; set; }
        public string Licens { get; set; }
        public string AccesToken { get; set; }
    }
}
