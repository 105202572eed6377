/*
 * Sends license operations to a remote SOAP service over HTTP: renewing a lease, fetching a trial
 * license, validating, registering and unregistering. The constructor resolves the endpoint once.
 * Each operation then goes through Invoke with an argument array whose order defines the wire
 * message. Each synchronous method also has a Begin/End pair: Begin starts the call and returns an
 * IAsyncResult, and End takes that same handle, waits for the call to finish and returns its
 * result. Only RenewLease and ValidateEx carry the shared culture header, which the response can
 * overwrite.
 */
using System;
using System.ComponentModel;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace Elrora.Licensing.ExternalLicenseServer
{
	[System.Web.Services.WebServiceBindingAttribute(Name="ELRORA|Licensing ServerSoap", Namespace="http://www.elrora.com/licensing/")]
	[System.ComponentModel.ToolboxItem(false)]
	[System.ComponentModel.DesignTimeVisible(false)]
	[System.ComponentModel.Browsable(false)]
	public class GBLicensingServer : System.Web.Services.Protocols.SoapHttpClientProtocol
	{
		/// <summary>
		/// Sent only with RenewLease and ValidateEx. Set CultureName before those calls, and expect
		/// the response header to replace the value afterwards.
		/// </summary>
		public LicenseCultureSoapHeader LicenseCultureSoapHeaderValue;

		public GBLicensingServer() {
			// A missing key falls back to the default endpoint below; a configured value replaces
			// it for this instance only.
			string urlSetting = System.Configuration.ConfigurationManager.AppSettings["Elrora.Licensing.ExternalLicenseServer.Elrora.Licensing Server"] ;
			if ((urlSetting != null)) {
				this.Url = urlSetting + "";
			}
			else {
				this.Url = "http://www.elrora.local/licensingserver.asmx";
			}
		}
		
		/// <summary>
		/// Document/literal, wrapped: the three arguments become child elements of a RenewLease
		/// element in the request namespace.
		/// </summary>
		[System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.elrora.com/licensing/RenewLease", RequestNamespace="http://www.elrora.com/licensing/", ResponseNamespace="http://www.elrora.com/licensing/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
		[System.Web.Services.Protocols.SoapHeaderAttribute("LicenseCultureSoapHeaderValue", Direction=System.Web.Services.Protocols.SoapHeaderDirection.InOut)]
		public string RenewLease(string originalLicenseXml, string profileHash, string keys) {
			// The order here is profileHash before keys, unlike Activate and ValidateEx, so the
			// arguments must be passed in exactly this sequence.
			object[] results = this.Invoke("RenewLease", new object[] {
						originalLicenseXml,
						profileHash,
						keys});
			return ((string)(results[0]));
		}
		
		/// <summary>
		/// Same message as RenewLease, but it returns at once; callback runs when the reply
		/// arrives.
		/// </summary>
		public System.IAsyncResult BeginRenewLease(string originalLicenseXml, string profileHash, string keys, System.AsyncCallback callback, object asyncState) {
			return this.BeginInvoke("RenewLease", new object[] {
						originalLicenseXml,
						profileHash,
						keys}, callback, asyncState);
		}
		
		/// <summary>
		/// Blocks until the call started by BeginRenewLease finishes, then returns its string
		/// result or throws its fault.
		/// </summary>
		public string EndRenewLease(System.IAsyncResult asyncResult) {
			object[] results = this.EndInvoke(asyncResult);
			return ((string)(results[0]));
		}
		
		/// <summary>
		/// This operation has no SoapHeaderAttribute, so the culture header field is neither sent
		/// nor updated by it.
		/// </summary>
		[System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.elrora.com/licensing/GetTrialLicense", RequestNamespace="http://www.elrora.com/licensing/", ResponseNamespace="http://www.elrora.com/licensing/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
		public string GetTrialLicense(string extra, string assemblyName, string profileHash) {
			// Sends extra, assemblyName and profileHash in that order and returns the service's
			// string reply from element 0.
			object[] results = this.Invoke("GetTrialLicense", new object[] {
						extra,
						assemblyName,
						profileHash});
			return ((string)(results[0]));
		}
		
		public System.IAsyncResult BeginGetTrialLicense(string extra, string assemblyName, string profileHash, System.AsyncCallback callback, object asyncState) {
			return this.BeginInvoke("GetTrialLicense", new object[] {
						extra,
						assemblyName,
						profileHash}, callback, asyncState);
		}
		
		public string EndGetTrialLicense(System.IAsyncResult asyncResult) {
			object[] results = this.EndInvoke(asyncResult);
			return ((string)(results[0]));
		}
		
		/// <summary>
		/// Carries the culture header both ways, like RenewLease, and takes five arguments where
		/// Validate takes three.
		/// </summary>
		[System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.elrora.com/licensing/ValidateEx", RequestNamespace="http://www.elrora.com/licensing/", ResponseNamespace="http://www.elrora.com/licensing/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
		[System.Web.Services.Protocols.SoapHeaderAttribute("LicenseCultureSoapHeaderValue", Direction=System.Web.Services.Protocols.SoapHeaderDirection.InOut)]
		public string ValidateEx(string licenseXml, string keys, string salt, string profileHash, string valuesXml) {
			// The five values are sent in this order: licenseXml, keys, salt, profileHash,
			// valuesXml.
			object[] results = this.Invoke("ValidateEx", new object[] {
						licenseXml,
						keys,
						salt,
						profileHash,
						valuesXml});
			return ((string)(results[0]));
		}
		
		/// <summary>
		/// The asynchronous form of ValidateEx, taking the same five arguments in the same order.
		/// </summary>
		public System.IAsyncResult BeginValidateEx(string licenseXml, string keys, string salt, string profileHash, string valuesXml, System.AsyncCallback callback, object asyncState) {
			return this.BeginInvoke("ValidateEx", new object[] {
						licenseXml,
						keys,
						salt,
						profileHash,
						valuesXml}, callback, asyncState);
		}
		
		/// <summary>
		/// Waits on the handle from BeginValidateEx and returns its string result.
		/// </summary>
		public string EndValidateEx(System.IAsyncResult asyncResult) {
			object[] results = this.EndInvoke(asyncResult);
			return ((string)(results[0]));
		}
		
		/// <summary>
		/// Sends no culture header, and unlike ValidateEx it sends no profile hash or values XML.
		/// </summary>
		[System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.elrora.com/licensing/Validate", RequestNamespace="http://www.elrora.com/licensing/", ResponseNamespace="http://www.elrora.com/licensing/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
		public string Validate(string licenseXml, string keys, string salt) {
			object[] results = this.Invoke("Validate", new object[] {
						licenseXml,
						keys,
						salt});
			return ((string)(results[0]));
		}
		
		public System.IAsyncResult BeginValidate(string licenseXml, string keys, string salt, System.AsyncCallback callback, object asyncState) {
			return this.BeginInvoke("Validate", new object[] {
						licenseXml,
						keys,
						salt}, callback, asyncState);
		}
		
		public string EndValidate(System.IAsyncResult asyncResult) {
			object[] results = this.EndInvoke(asyncResult);
			return ((string)(results[0]));
		}
		
		/// <summary>
		/// The generateLicense flag is serialized as an XML boolean element between serialNumber
		/// and valuesXml.
		/// </summary>
		[System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.elrora.com/licensing/RegisterEx", RequestNamespace="http://www.elrora.com/licensing/", ResponseNamespace="http://www.elrora.com/licensing/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
		public string RegisterEx(string licenseXml, string keys, string serialNumber, bool generateLicense, string valuesXml) {
			// The bool is boxed into the object array. The order must stay licenseXml, keys,
			// serialNumber, generateLicense, valuesXml.
			object[] results = this.Invoke("RegisterEx", new object[] {
						licenseXml,
						keys,
						serialNumber,
						generateLicense,
						valuesXml});
			return ((string)(results[0]));
		}
		
		public System.IAsyncResult BeginRegisterEx(string licenseXml, string keys, string serialNumber, bool generateLicense, string valuesXml, System.AsyncCallback callback, object asyncState) {
			return this.BeginInvoke("RegisterEx", new object[] {
						licenseXml,
						keys,
						serialNumber,
						generateLicense,
						valuesXml}, callback, asyncState);
		}
		
		public string EndRegisterEx(System.IAsyncResult asyncResult) {
			object[] results = this.EndInvoke(asyncResult);
			return ((string)(results[0]));
		}
		
		/// <summary>
		/// A void operation: success shows only as Invoke returning without an exception.
		/// </summary>
		[System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.elrora.com/licensing/Register", RequestNamespace="http://www.elrora.com/licensing/", ResponseNamespace="http://www.elrora.com/licensing/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
		public void Register(string licenseXml, string keys) {
			// The reply array is discarded because there is no return value; a SOAP fault still
			// throws here.
			this.Invoke("Register", new object[] {
						licenseXml,
						keys});
		}
		
		/// <summary>
		/// Nothing useful is produced at completion; call EndRegister to observe any fault.
		/// </summary>
		public System.IAsyncResult BeginRegister(string licenseXml, string keys, System.AsyncCallback callback, object asyncState) {
			return this.BeginInvoke("Register", new object[] {
						licenseXml,
						keys}, callback, asyncState);
		}
		
		/// <summary>
		/// Discards the results but still rethrows any error from the call started by
		/// BeginRegister.
		/// </summary>
		public void EndRegister(System.IAsyncResult asyncResult) {
			this.EndInvoke(asyncResult);
		}
		
		/// <summary>
		/// Mirrors Register with the same two arguments, and likewise sends no culture header.
		/// </summary>
		[System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.elrora.com/licensing/Unregister", RequestNamespace="http://www.elrora.com/licensing/", ResponseNamespace="http://www.elrora.com/licensing/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
		public void Unregister(string licenseXml, string keys) {
			this.Invoke("Unregister", new object[] {
						licenseXml,
						keys});
		}
		
		public System.IAsyncResult BeginUnregister(string licenseXml, string keys, System.AsyncCallback callback, object asyncState) {
			return this.BeginInvoke("Unregister", new object[] {
						licenseXml,
						keys}, callback, asyncState);
		}
		
		/// <summary>
		/// Needed only to wait for the call and surface a fault; no value is returned.
		/// </summary>
		public void EndUnregister(System.IAsyncResult asyncResult) {
			this.EndInvoke(asyncResult);
		}
	}

	/// <summary>
	/// This header lives in a different XML namespace from the activation proxy's header of the
	/// same name, so each proxy must use its own type.
	/// </summary>
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.elrora.com/licensing/")]
	[System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.elrora.com/licensing/", IsNullable=false)]
	public class LicenseCultureSoapHeader : SoapHeader {
		public string CultureName;
	}
}
