/*
 * Answers with a 1x1 PNG image and, when query parameter "a" is present, first sets an HttpOnly
 * "auth_geostream" cookie holding that value.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Drawing;
using Zennetia.SyraLor.ImageUtils;
using System.Drawing.Imaging;

namespace Zennetia.SyraLor.GeoStream.Server
{
    /// <summary>
    /// A simple page that indicates to the client that they have been tracked
    /// on the server.
    /// </summary>
    public class Register : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
	        string auth = Request["a"];
	        
            if(auth != null)
            {
                HttpCookie cookie = new HttpCookie("auth_geostream", auth);
                cookie.HttpOnly = true;
                // Domain comes from query parameter "d". If it is absent, the cookie has no
                // explicit domain.
                cookie.Domain = Request["d"];
                Response.AppendCookie(cookie);
                Response.AddHeader("p3p", "CP=\"IDC DSP COR ADM DEVi TAIi PSA PSD IVAi IVDi CONi HIS OUR IND CNT\"");
                
            }
            
            // Marked no-cache so repeated loads of the image reach the server again.
            Response.CacheControl = "no-cache";
            
		    // Cross-origin headers are set before the image body is written.
		    CrossOriginHandler.SetAllowCrossSiteRequestOrigin(Context);
		    
            ASPGraphicsUtils.WriteToOutputAsPNG(new Bitmap(1,1), Response);
        }
    }
}
