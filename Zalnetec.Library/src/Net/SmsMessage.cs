/*
 * Data holder for one SMS message: message type, notification, transfer and client ids, flash
 * flag, sender and recipient addresses with their types, text or binary content, delivery status,
 * sent and delivered times kept as strings, and the time the server processed it.
 */
using System;

namespace Zalnetec.Library.Net
{
	public class SmsMessage
	{
		public string messageType {get;set;}
		public string notificationId {get;set;}
		public string transferId {get;set;}
		public bool messageFlashSms {get;set;}		
		public string senderAddress {get;set;}
		public string senderAddressType {get;set;}
		public string recipientAddress {get;set;}
		public string recipientAddressType {get;set;}
		public string textMessageContent  {get;set;}		
		public bool userDataHeaderPresent {get;set;}
		public string[] binaryMessageContent  {get;set;}		
		public string deliveryReportMessageStatus  {get;set;}			
		public string sentOn  {get;set;}	
		public string deliveredOn  {get;set;}		
		public string clientMessageId {get;set;}
		public DateTime ServerProcessTime {get;set;}
		
		public override string ToString()
		{
			// Includes only the notification id, the sender address and the text content; any of
			// these that is null is printed as empty.
			return string.Format("Notification-Id: {0} / Absender: {1} / Nachricht: {2}", notificationId, senderAddress, textMessageContent);
		}
	}
}
