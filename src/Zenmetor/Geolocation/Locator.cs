/*
 * Holds a geolocation service URL and forwards both construction and Start to a static nested
 * platform class, passing the Locator instance to each call.
 */
using UnityEngine;

namespace Zenmetor.Geolocation
{
    public class Locator
    {
        private readonly string _serviceURL;
        private int _instanceId;

        public Locator(string serviceURL)
        : this(serviceURL, null) {}

        public Locator(string serviceURL, System.Action<bool, string> callback)
        {
            _serviceURL = serviceURL;
            platform.Init(serviceURL, this);
        }

        public string serviceURL
        {
            get { return _serviceURL; }
        }

        /// <summary>
        /// The setters are private, so errorMessage and geoData can only be assigned by Locator's
        /// own code, including the nested platform class.
        /// </summary>
        public string errorMessage { get; private set; }

        public string geoData { get; private set; }

        /// <summary>
        /// Init already ran in the constructor, so Start always reaches the platform class after
        /// Init for the same instance.
        /// </summary>
        public void Start()
        {
            platform.Start(this);
        }   

        private static class platform
        {
            public static void Init(string URL, Locator instance)
            {
            }
            public static void Start(Locator instance)
            {
            }
        }
    }
}
