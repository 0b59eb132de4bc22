/*
 * Extends WebClient so that every HTTP request it creates carries one CookieContainer. Cookies set
 * by earlier responses are then sent with later requests from the same instance.
 */
using System;
using System.Net;
using System.Web;

namespace Evratra.Secretary.SupportUploader
{
    public class WebClientEx : WebClient
    {
        private CookieContainer m_container;

        public WebClientEx() : base()
        {
            this.m_container = new System.Net.CookieContainer();
        }

        /// <summary>
        /// Passing the same container to several instances makes them share cookies.
        /// </summary>
        public WebClientEx(CookieContainer cookieContainer) : base()
        {
            this.m_container = cookieContainer;
        }

        public CookieContainer CookieContainer
        {
            get
            {
                return this.m_container;
            }
            set
            {
                this.m_container = value;
            }
        }

        protected override WebRequest GetWebRequest(Uri address)
        {
            WebRequest request = base.GetWebRequest(address);
            // Non-HTTP requests are returned without a cookie container.
            if (request is HttpWebRequest)
            {
                // assign cookie
                (request as HttpWebRequest).CookieContainer = this.m_container;
            }
            return request;
        }
    }
}
