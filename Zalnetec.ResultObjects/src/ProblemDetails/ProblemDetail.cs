/*
 * Problem-detail response body built from an enum error code. Create reads the code's
 * ProblemDetailAttribute for the title and detail, and turns the first underscore-separated
 * segment of the code's name into a documentation link for Type. The Order values on the JSON
 * properties put type, title, detail and instance before data in the serialized output.
 */
using System;
using System.Reflection;
using Zalnetec.ResultObjects;
using Newtonsoft.Json;

namespace Zalnetec.ResultObjects.ProblemDetails
{
    public class ProblemDetail
    {
        [JsonProperty("type", Order = -3)]
        public string Type { get; set; }

        [JsonProperty("title", Order = -3)]
        public string Title { get; set; }

        [JsonProperty("detail", Order = -3)]
        public string Detail { get; set; }

        /// <summary>
        /// Instance and Data are left out of the JSON when they are null.
        /// </summary>
        [JsonProperty("instance", NullValueHandling = NullValueHandling.Ignore, Order = -3)]
        public string Instance { get; set; }
        
        [JsonProperty("data", NullValueHandling = NullValueHandling.Ignore, Order = -2)]
        public object Data { get; set; }

        public static ProblemDetail Create<TMessageKey>(TMessageKey errorCode, string instance, object data = null) where TMessageKey : Enum
        {
            var detailCode = typeof(TMessageKey).GetField(errorCode.ToString());
            var attr = detailCode.GetCustomAttribute<ProblemDetailAttribute>();
            // A code without ProblemDetailAttribute cannot be described, so Create throws rather
            // than return an empty title.
            if (attr == null)
                throw new Exception($"ErrorDetailAttribute not found for {errorCode}");

            // When the payload is itself a ProblemDetail, its Instance is cleared on the passed
            // object so that only the outer detail carries one.
            var errorDetail = data as ProblemDetail;
            if(errorDetail != null)
                errorDetail.Instance = null;

            return new ProblemDetail
            {
                Title = attr.Title,
                Detail = attr.Detail,
                Instance = instance,
                Data = data,
                Type = GetTypeForMessageKey(errorCode)
            };
        }

        protected static string GetTypeForMessageKey<TMessageKey>(TMessageKey messageKey) where TMessageKey : Enum
        {
            string type;

            // The name prefix picks the documentation page, and the full name becomes the anchor:
            // admin_x_y maps to the admin page with fragment admin_x_y. Any other prefix throws
            // NotImplementedException.
            switch (messageKey.ToString().Split('_')[0])
            {
                case "manager":
                    type = $"https://wiki.example/index.php/Fehlercodes_(zalnetec_manager)#{messageKey}";
                    break;
                case "admin":
                    type =$"https://wiki.example/index.php/Fehlercodes_(zalnetec_admin)#{messageKey}";
                    break;
                case "wdm":
                    type = $"https://wiki.example/index.php/Fehlercodes_(wdm)#{messageKey}";
                    break;
                case "roadnetwork":
                    type = $"https://wiki.example/index.php/Fehlercodes_(roadnetwork)#{messageKey}";
                    break;
                default:
                    throw new NotImplementedException();
            }

            return type;
        }
    }

    /// <summary>
    /// The new Data is a separate property from the base Data; Create fills only the base one, and
    /// setting one leaves the other unchanged.
    /// </summary>
    public class ProblemDetail<TData> : ProblemDetail
    {
        public new TData Data { get; set; }
    }

    public class ProblemDetailAttribute : Attribute
    {
        public string Title { get; }
        public string Detail { get; }

        /// <summary>
        /// Detail is optional and stays null when omitted.
        /// </summary>
        public ProblemDetailAttribute(string title, string detail = null)
        {
            Title = title;
            Detail = detail;
        }
    }

    public class ProblemDetailInformationAttribute : Attribute
    {
        public string Information { get; protected set; }

        public ProblemDetailInformationAttribute(string information)
        {
            Information = information;
        }
    }
}
