using System.Net.NetworkInformation;
using Zennetia.SyraLor;
using Zennetia.SyraLor.Repositories;
using Zennetia.SyraLor.Serialization;
using System.Reflection;

namespace Zennetia.SyraLor
{
	/// <summary>
	/// Used for sending through a message about the intended use of the syralor.net assembly
	/// </summary>
	public class ContactInfo
	{
		/// <summary>
		/// Used for sending through a message about the intended use of the syralor.net assembly
		/// </summary>
		public ContactInfo()
		{
			// Company and Product start null while the contact fields start as "N/A", so readers
			// of this object must handle both forms.
			Company = null;
			Email = "N/A";
			Phone = "N/A";
			Url = "N/A";
			// Every flag defaults to true, so all details are sent and the user is notified unless
			// a caller switches them off.
			ShowWindow = true;
			IncludeAssemblies = true;
			IncludeDetails = true;
			IncludeSystemInfo = true;
			Product = null;
		}

		/// <summary>
		/// Used for sending through a message about the intended use of the syralor.net assembly
		/// </summary>
		/// <param name="company">The name of the company using the assembly</param>
		/// <param name="email">Email address to send relevant information</param>
		/// <param name="url">The website of the company using the assembly</param>
		/// <param name="phone">Phone number to contact with regards to information</param>
		/// <param name="showWindow">Whether or not the user will be notified at the time of sending this information</param>
		public ContactInfo(string company, string email, string url, string phone, bool showWindow)
			: this()
		{
			// Arguments are stored as given, so passing null replaces the "N/A" default with null.
			Company = company;
			Email = email;
			Phone = phone;
			Url = url;
			ShowWindow = showWindow;
		}

		/// <summary>
		/// Used for sending through a message about the intended use of the syralor.net assembly
		/// </summary>
		/// <param name="company">The name of the company using the assembly</param>
		/// <param name="email">Email address to send relevant information</param>
		/// <param name="url">The website of the company using the assembly</param>
		/// <param name="phone">Phone number to contact with regards to information</param>
		public ContactInfo(string company, string email, string url, string phone)
			: this()
		{
			// ShowWindow and the three Include flags keep the true defaults from the chained
			// constructor, so the user is notified unless the five-argument overload is used.
			Company = company;
			Email = email;
			Phone = phone;
			Url = url;
		}

		/// <summary>
		/// Used for sending through a message about the intended use of the syralor.net assembly
		/// </summary>
		/// <param name="company">The name of the company using the assembly</param>
		/// <param name="email">Email address to send relevant information</param>
		/// <param name="url">The website of the company using the assembly</param>
		public ContactInfo(string company, string email, string url)
			: this()
		{
			Company = company;
			Email = email;
			// Phone ends up null here, not the "N/A" that the parameterless constructor gives.
			Phone = null;
			Url = url;
		}

		/// <summary>
		/// Used for sending through a message about the intended use of the syralor.net assembly
		/// </summary>
		/// <param name="company">The name of the company using the assembly</param>
		/// <param name="email">Email address to send relevant information</param>
		public ContactInfo(string company, string email)
			: this()
		{
			Company = company;
			Email = email;
			// Overrides the "N/A" placeholders set by the chained constructor, so an instance
			// built from company and email alone has a null Phone and Url rather than "N/A".
			Phone = null;
			Url = null;
		}

		///<summary>
		/// The Email of the user of the syralor.net assembly.
		///</summary>
		public string Email { get; set; }

		///<summary>
		/// The URL of the user of the syralor.net assembly.
		///</summary>
		public string Url { get; set; }

		///<summary>
		/// The Company name of the user of the syralor.net assembly.
		///</summary>
		public string Company { get; set; }

		///<summary>
		/// The Phone number of the user of the syralor.net assembly.
		///</summary>
		public string Phone { get; set; }

		///<summary>
		/// The product in which the data has been stored and is being viewed with.
		///</summary>
		public string Product { get; set; }

		/// <summary>
		/// Whether or not the user of the software will be contacted to advise that the detail is being sent
		/// </summary>
		public bool ShowWindow { get; set; }

		/// <summary>
		/// Whether or not info about <see cref="Assembly"/> will be sent.
		/// </summary>
		public bool IncludeAssemblies { get; set; }

		/// <summary>
		/// Whether or not a message will be sent.
		/// </summary>
		public bool IncludeDetails { get; set; }

		/// <summary>
		/// Whether or not specific info about the computer the software is being run on will be sent.
		/// </summary>
		public bool IncludeSystemInfo { get; set; }
	}

}
