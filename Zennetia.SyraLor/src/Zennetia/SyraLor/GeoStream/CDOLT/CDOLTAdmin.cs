using System;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System.Collections.Generic;
using System.Net;
using System.Configuration;
using System.Web;
using NativeInterop;
using Zennetia.SyraLor.GeoStream.Authentication;

namespace Zennetia.SyraLor.GeoStream.CDOLT
{
    public static class CDOLTAdmin
    {
        // A collection of masks that determine what to let through.
        static List<IPRange> _netmasks = new List<IPRange>();

        static CDOLTAdmin()
        {
            
            if (ConfigurationManager.AppSettings["CustomDataMasks"] != null)
            {
                string maskFile = Path.Combine(HttpRuntime.AppDomainAppPath, ConfigurationManager.AppSettings["CustomDataMasks"]);

                try
                {
                    StreamReader reader = new StreamReader(maskFile);
                    XmlSerializer deserializer = new XmlSerializer(typeof(Netmasks));
                    Netmasks netmasks = (Netmasks)deserializer.Deserialize(XmlReader.Create(reader));
                    foreach (string netmask in netmasks.netmask)
                    {
                        _netmasks.Add(IPRange.Parse(netmask));
                    }
                }
                catch (Exception)
                {

                }
                
            }
        }

        public static bool MasksEmpty()
        {
            return _netmasks.Count == 0;
        }

        public static bool PassesMask(IPAddress ip)
        {
            foreach (IPRange netmask in _netmasks)
            {
                if (netmask.Contains(ip))
                {
                    return true;
                }
            }

            return false;
        }

        public static List<string> GetUserNames()
        {
            List<string> usernames = new List<string>();
            foreach (KeyValuePair<string, AuthenticatedUser> pair in ServerAuthenticator.Users)
            {
                usernames.Add(pair.Key);
            }

            return usernames;
        }
        
        public static ulong GetUserID(string username)
        {
            
            return ServerAuthenticator.Users[username].UserID;
        }

        public static UserConfig LoadUserData(string username)
        {
            ulong userId = ServerAuthenticator.Users[username].UserID;

            return CDOLT.LoadUserConfig(userId);
        }

        public static bool AddUserToLayer(string username, string layername, string userNameToAdd)
        {
            return CDOLT.AddUserToLayerForOwner(layername,
                        ServerAuthenticator.Users[username].UserID,
                        ServerAuthenticator.Users[userNameToAdd].UserID);
        }

        public static bool DeleteUserFromLayer(string username, string layername, string userNameToRemove)
        {
            return CDOLT.RemoveUserFromLayerForOwner(layername,
                    ServerAuthenticator.Users[username].UserID,
                    ServerAuthenticator.Users[userNameToRemove].UserID);
        }

        public static bool DeleteLayer(string username, string layername)
        {
            return CDOLT.DeleteLayerForUser(username,
                    ServerAuthenticator.Users[username].UserID,
                    layername);
        }

        public static void RenameLayer(string username, string oldLayerName, string newLayerName)
        {
            CDOLT.RenameLayerForUser(username, 
                        ServerAuthenticator.Users[username].UserID,
                        oldLayerName, 
                        newLayerName);
        }

        public static bool IsLayerNameValid(string name, out string reason)
        {
            return LayerNameValidator.IsLayerNameValid(name, out reason);
        }

        public static void AddCDOLTUser(string username, string Password, ulong UserID)
        {
            ServerAuthenticator.AddUser(username, Password, UserID);
            CDOLT.CreateUserConfigFile(username, UserID);
        }

        public static void UpdateGeoStreamServer(string username, string geostreamServer)
        {
            CDOLT.SetUserGeoStreamServer(ServerAuthenticator.Users[username].UserID, geostreamServer );
        }

        public static void DeleteCDOLTUser(string username)
        {
            ServerAuthenticator.RemoveUser(ServerAuthenticator.Users[username].UserID);
        }

        public static void SetPassword(string username, string newPassword)
        {
            ServerAuthenticator.ChangePassword(ServerAuthenticator.Users[username].UserID, newPassword);
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.312")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public class Netmasks
    {
        private string[] netmaskField;

        [System.Xml.Serialization.XmlElementAttribute("netmask")]
        public string[] netmask
        {
            get
            {
                return this.netmaskField;
            }
            set
            {
                this.netmaskField = value;
            }
        }
    }
}
