/*
 * Bundles several contraction-hierarchy requests into one request sent to the batch path, and
 * turns server XML error elements into exceptions. Each child request is written in list order
 * under a single XML or JSON root, and the batch timeout is the sum of the children's timeouts.
 * When the XML reply arrives, its child elements are matched to the requests by position alone,
 * and each child parses its own element, so both order and count must line up. A reply whose root
 * is not a batch response is passed to ChErrorFactory, which builds the exception for the error
 * code but leaves throwing it to the caller.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Zennetia.SyraLor.InternalAPI.Routing;
using Zennetia.SyraLor.Exceptions;
using Zennetia.SyraLor.Geometry;
using Zennetia.SyraLor.Nii.JSON;
using Zennetia.SyraLor.Routing;

namespace NativeInterop
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml;
    using Zennetia.SyraLor;
    using Zennetia.SyraLor.Exceptions;
    using Zennetia.SyraLor.InternalAPI.Routing;
    using Zennetia.SyraLor.Internal.Routing.ContractionHierarchy;
    using Zennetia.SyraLor.Routing;
    using Zennetia.SyraLor.Nii.JSON;

    // Batch Request
    internal class BatchRequest : Zennetia.SyraLor.Internal.Routing.ContractionHierarchy.Request
    {
        private const string RequestXmlElement = "BatchRq";
        private const string ResponseXmlElement = "BatchRsp";
        private const string ProfileIdKey = "profileID";

        private const string RequestTypeJsonValue = "BatchRequest";
        private const string RequestVersionJsonValue = "1.0";

        private const string RequestsJsonKey = "Requests";

        /// <summary>
        /// Children in the order they are serialised; ProcessXmlResponse relies on this same order
        /// to hand back replies.
        /// </summary>
        private List<Zennetia.SyraLor.Internal.Routing.ContractionHierarchy.Request> _requests;


        public BatchRequest(
            params Zennetia.SyraLor.Internal.Routing.ContractionHierarchy.Request[] requests
            ) : base(null)
        {
            // Copies the params array into a new list, so later changes to the caller's array do
            // not alter the batch; a call with no arguments gives an empty batch.
            _requests = new List<Zennetia.SyraLor.Internal.Routing.ContractionHierarchy.Request>(requests);
        }

        public override int Timeout
        {
            get
            {
                // Sums the children's timeouts: children with 100 and 250 give 350, and an empty
                // batch gives 0.
                int timeout = 0;
                foreach(var r in _requests)
                {
                    timeout += r.Timeout;
                }
                return timeout;
            }
        }

        public override string Path { get { return "/batch"; } }

        internal override XmlElement GetRequestXml(XmlDocument doc)
        {
            var rootElement = doc.CreateElement(RequestXmlElement);
            foreach(Zennetia.SyraLor.Internal.Routing.ContractionHierarchy.Request r in _requests)
            {
                rootElement.AppendChild(r.GetRequestXml(doc));
            }

            return rootElement;
        }

        internal override JSONObject GetRequestJson()
        {
            var jsonMessage = new JSONObject();
            // The message carries the batch type and version, then an array of each child's own
            // JSON, in list order, under Requests.
            jsonMessage.put(RequestTypeJsonKey, RequestTypeJsonValue);
            jsonMessage.put(RequestVersionJsonKey, RequestVersionJsonValue);
            var requestsArray = new JsonArray();

            foreach (var request in _requests)
            {
                requestsArray.put(request.GetRequestJson());
            }
            jsonMessage.put(RequestsJsonKey, requestsArray);
            return jsonMessage;
        }

        internal override void ProcessXmlResponse(XmlElement batchRsp)
        {
            // A root other than BatchRsp is read as an error element with Code and Message
            // children.
            if(batchRsp.Name != ResponseXmlElement)
            {
                throw ChErrorFactory.CreateException(batchRsp);
            }

            var chResponses = batchRsp.SelectNodes("*");
            // The count check runs before any child is processed, so on a mismatch no child sees a
            // reply; 3 requests against 2 reply elements throws with Expected 3 got 2.
            if (chResponses.Count != _requests.Count)
            {
                throw new SerializationException(string.Format("Incorrect number of responses for batch request. Expected {0} got {1}", _requests.Count, chResponses.Count));
            }

            for (var i = 0; i < _requests.Count; i++)
            {
                // Replies are paired by position: the i-th element child goes to the i-th request,
                // whatever its element name.
                _requests[i].ProcessXmlResponse((System.Xml.XmlElement) chResponses[i]);
            }
        }

        internal override void ProcessJsonResponse(JSONObject jsonResponse)
        {
            // Batches are only answered in XML, so JSON and binary replies are rejected.
            throw new NotSupportedException();
        }

        internal override void ProcessBinaryResponseStream(ResponseStream stream)
        {
            throw new NotSupportedException();
        }
    }

    // Exceptions
    internal static class ChErrorFactory
    {
        internal static Exception CreateException(XmlElement errorElement)
        {
            // Code and Message are read without checks, so both children must be present for the
            // cast and InnerText to succeed.
            var errorCodeNode = (XmlElement)errorElement.SelectSingleNode("Code");
            var errorCode = errorCodeNode.InnerText;
            var messageNode = (XmlElement)errorElement.SelectSingleNode("Message");
            var message = messageNode.InnerText;

            if (errorCode == "MissingDataError")
            {
                // List the required CHs
                var required = new List<CHParameters>();
                // A missing-data error lists one CHParameters element per needed hierarchy under
                // Details, each with a strategy and a vehicle spec; these become AvailableCHs on
                // the exception.
                var detailsNode = (XmlElement)errorElement.SelectSingleNode("Details");
                foreach (XmlElement requiredChNode in detailsNode.SelectNodes("CHParameters"))
                {
                    required.Add(new CHParameters
                    {
                        Strategy =
                            RoutingStrategyXml.
                            StrategyFromXml(requiredChNode.SelectSingleNode("Strategy")),
                        VehicleSpec =
                            VehicleSpecXml.
                            FromXml(requiredChNode.SelectSingleNode(VehicleSpecXml.RootElementName))
                    });
                }

                return new ContractionHierarchiesStateException(message)
                {
                    AvailableCHs = required
                };
            }

            else if(errorCode == "EncodingError")
            {
                return new SerializationException(message);
            }
                
            else if(errorCode == "ServerError")
            {
                return new ServerException(message);
            }

            else
            {
                // An unknown code still yields a SerializationException that names the code, and
                // the server's Message text is dropped.
                return new SerializationException(
                    string.Format(
                        "Error while decoding an error from the CH server. Don't know what an '{0}' error is.",
                        errorCode));
            }
        }
    }
}
