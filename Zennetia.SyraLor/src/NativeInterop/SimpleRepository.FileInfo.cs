using System;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Zennetia.SyraLor.Repositories;
using Zennetia.SyraLor.Serialization;

namespace NativeInterop
{
	internal class RepositoryReport : IJSONSerializable
	{
		private const string NotFound = "not found";

		public RepositoryReport(SimpleRepository repository)
		{
			Date = DateTime.Now.ToString();

			IPHostEntry host;
			host = Dns.GetHostEntry(Dns.GetHostName());
			MachineName = TryGetValue(host.HostName);
			foreach (IPAddress ip in host.AddressList)
			{
				if (ip.AddressFamily.ToString() == "InterNetwork")
				{
					MachineIP = TryGetValue(ip.ToString());
					break;
				}
			}

			FilePath = TryGetValue(repository.FileName);

			FileType = TryGetValue(FilePath.Substring((FilePath.LastIndexOfAny(".".ToCharArray()) + 1)));

			Vendor = TryGetValue(repository.CopyrightString);

			if (repository.Countries.Length > 0)
				Country = TryGetValue(repository.Countries[0].ToString());
			else if (repository.HasGlobalData)
				Country = "Global";
			else
				Country = "Unknown";

			Quarter = GetQuarter(repository);

			FileSpecificData = TryGetValue(GetFileSpecificData(repository.ToString()));

		}

		public string Date { get; private set; }
		public string MachineName { get; private set; }
		public string MachineIP { get; private set; }
		public string FilePath { get; private set; }
		public string FileType { get; private set; }
		public string Vendor { get; private set; }
		public string Country { get; private set; }
		public string Quarter { get; private set; }
		public string FileSpecificData { get; set; }

		private string GetQuarter(SimpleRepository repository)
		{
			string temp = NotFound;
			if (!string.IsNullOrEmpty(repository.VendorVersion))
				temp = repository.VendorVersion;
			else if (!string.IsNullOrEmpty(repository.Version))
				temp = CleanUpQuarter(repository.Version);

			return temp;
		}

		private string CleanUpQuarter(string quarter)
		{
			try
			{
				string cleanQuarter = string.Empty;
				var QuarterDate = quarter.Split(' ')[0].Split('/');
				cleanQuarter = QuarterDate[2]; // use the year only
				if (int.Parse(QuarterDate[1]) < 4)
					cleanQuarter += ".1";
				else if (int.Parse(QuarterDate[1]) < 7)
					cleanQuarter += ".2";
				else if (int.Parse(QuarterDate[1]) < 10)
					cleanQuarter += ".3";
				else if (int.Parse(QuarterDate[1]) < 13)
					cleanQuarter += ".4";
				return cleanQuarter;
			}
			catch
			{
			}
			return NotFound;
		}

		private string GetFileSpecificData(string text)
		{
			var parts = new List<string>();
			foreach (string part in text.Split('_'))
			{
				if (!part.Contains(Vendor) && part != Country && !Regex.IsMatch(part, @"\d"))
					parts.Add(part);
			}
			return string.Join("_", parts.ToArray());
		}

		private string TryGetValue(string value)
		{
			string target = string.Empty;
			if (value != null && value.Length > 0)
				target = value;
			else
			{
				target = NotFound;
			}
			return target;

		}

		public void SendNotification(string data)
		{
			for (int i = 0; i < 6; i++)
			{
				try
				{
					var request = (HttpWebRequest) WebRequest.Create("http://reports.example:5050/repository_creation_notification");
					request.ContentType = "application/json; charset=utf-8";
					request.Method = "POST";
					request.ContentLength = Encoding.UTF8.GetByteCount(data);
					using (var sw = new System.IO.StreamWriter(request.GetRequestStream()))
						sw.Write(data);

					using (request.GetResponse())
					{
					}

					break; // succeeded, no more looping needed.
				}
				catch
				{
					//try again later
					Thread.Sleep(10000);
				}
			}
		}

		public string JSONName { get { return "__createdDataFileInfo"; } }

		public JSONObject ToJSON()
		{
			return new JSONObject
			{
				{"Date", Date},
				{"MachineName", MachineName},
				{"MachineIP", MachineIP},
				{"FilePath", FilePath},
				{"FileType", FileType},
				{"Vendor", Vendor},
				{"Country", Country},
				{"Quarter", Quarter},
				{"FileSpecificData", FileSpecificData}
			};
		}

		public void FromJSON(JSONObject source)
		{
			Date = source.Get("Date", string.Empty);
			MachineName = source.Get("MachineName", string.Empty);
			MachineIP = source.Get("MachineIP", string.Empty);
			FilePath = source.Get("FilePath", string.Empty);
			FileType = source.Get("FileType", string.Empty);
			Vendor = source.Get("Vendor", string.Empty);
			Country = source.Get("Country", string.Empty);
			Quarter = source.Get("Quarter", string.Empty);
			FileSpecificData = source.Get("FileSpecificData", string.Empty);
		}
	}

	internal class ValueEventArgs<T> : EventArgs
	{
		public T Value;
	}

}
