/*
 * Sends a license activation request to a remote SOAP service over HTTP. The constructor picks the
 * endpoint, and then Activate, or BeginActivate followed by EndActivate on the same IAsyncResult,
 * sends the license XML, keys and profile hash and returns the service's string reply. The public
 * culture header goes out with each Activate call and is replaced by the header in the response,
 * so one instance carries that state between calls.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace Elrora.Licensing.ExternalActivationServer
{
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Web.Services.WebServiceBindingAttribute(Name="ELRORA|Licensing Activation ServerSoap", Namespace="http://www.elrora.com/licensing/activation")]
	public class ElroraLicensingActivationServer : System.Web.Services.Protocols.SoapHttpClientProtocol
	{
		/// <summary>
		/// Set CultureName here before calling Activate; because the header direction is InOut, the
		/// value returned by the service overwrites it after the call.
		/// </summary>
		public LicenseCultureSoapHeader LicenseCultureSoapHeaderValue;

		public ElroraLicensingActivationServer() {
			// When this setting key is absent, the built-in default endpoint below is used
			// instead.
			string urlSetting = System.Configuration.ConfigurationManager.AppSettings["Elrora.Licensing.ExternalActivationServer.Elrora.Licensing Activation Server"];
			if ((urlSetting != null)) {
				this.Url = urlSetting + "";
			}
			else {
				this.Url = "http://www.elrora.local/activationserver.asmx";
			}
		}
		
		[System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.elrora.com/licensing/activation/Activate", RequestNamespace="http://www.elrora.com/licensing/activation", ResponseNamespace="http://www.elrora.com/licensing/activation", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
		[System.Web.Services.Protocols.SoapHeaderAttribute("LicenseCultureSoapHeaderValue", Direction=System.Web.Services.Protocols.SoapHeaderDirection.InOut)]
		public string Activate(string licenseXml, string keys, string profileHash) {
			// The array order must match the message parameter order: licenseXml, keys,
			// profileHash. Invoke blocks until the reply arrives and raises a SoapException on a
			// SOAP fault; element 0 holds the method's return value.
			object[] results = this.Invoke("Activate", new object[] {
						licenseXml,
						keys,
						profileHash});
			return ((string)(results[0]));
		}
		
		public System.IAsyncResult BeginActivate(string licenseXml, string keys, string profileHash, System.AsyncCallback callback, object asyncState) {
			return this.BeginInvoke("Activate", new object[] {
						licenseXml,
						keys,
						profileHash}, callback, asyncState);
		}
		
		/// <summary>
		/// Pass the IAsyncResult from BeginActivate; this waits for completion and surfaces any
		/// fault from the call.
		/// </summary>
		public string EndActivate(System.IAsyncResult asyncResult) {
			object[] results = this.EndInvoke(asyncResult);
			return ((string)(results[0]));
		}
	}

	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.elrora.com/licensing/activation")]
	[System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.elrora.com/licensing/activation", IsNullable=false)]
	public class LicenseCultureSoapHeader : SoapHeader {
		public string CultureName;
	}
}
