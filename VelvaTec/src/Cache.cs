/*
 * Keeps the app's session data in a private Android shared-preferences file, reached through one
 * shared instance. Object properties are stored as JSON strings and deserialized on every get, so
 * a change to a returned object is lost unless the property is set again. Setting the auth token
 * also passes it to WebApi's HTTP client, and the constructor does the same with any token stored
 * by an earlier run.
 */
using Android.Content;
using VelvaTec.Domain;
using VelvaTec.Domain.DTOs;
using VelvaTec.Mobile.Shared;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using Application = Android.App.Application;

namespace VelvaTec
{
    public class Cache : ICache
    {
        private readonly ISharedPreferences _cache;
        /// <summary>
        /// Built the first time the type is used, so the preferences file is opened and the stored
        /// token reaches WebApi before any caller reads the cache.
        /// </summary>
        private static readonly ICache _instance = new Cache();
        public static ICache Instance
        {
            get { return _instance; }
        }

        public Cache()
        {
            _cache = Application.Context.GetSharedPreferences("VelvaTec_Cache", FileCreationMode.Private);
            // A session kept from an earlier run goes on with its stored token.
            WebApi.Instance.UpdateHttpClient(AuthToken);
        }

        public AuthorizationToken AuthToken
        {
            get { return Get<AuthorizationToken>("AuthToken"); }
            // WebApi's HTTP client gets the new token before it is written, so requests use it
            // even if the commit fails.
            set { WebApi.Instance.UpdateHttpClient(value); PutString("AuthToken", value); }
        }
        public AgentDTO Agent
        {
            get { return Get<AgentDTO>("Agent"); }
            set { PutString("Agent", value); }
        }
        public BrokerDTO Broker
        {
            get { return Get<BrokerDTO>("Broker"); }
            set { PutString("Broker", value); }
        }
        public ClientDTO Client
        {
            get { return Get<ClientDTO>("Client"); }
            set { PutString("Client", value); }
        }
        public List<EmergencyContactDTO> Contacts
        {
            get { return Get<List<EmergencyContactDTO>>("Contacts"); }
            set { PutString("Contacts", value); }
        }
        public bool InitialPermissionsChecked
        {
            get { return _cache.GetBoolean("InitialPermissionsChecked", false); }
            set { PutBoolean("InitialPermissionsChecked", value); }
        }

        /// <summary>
        /// This value is not written to preferences, so it starts false on each run and Clear
        /// leaves it unchanged.
        /// </summary>
        public bool CheckedIn { get; set; }

        public bool Clear()
        {
            try
            {

                _cache.Edit().Clear().Commit();

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private T Get<T>(string key) where T : class
        {
            return JsonConvert.DeserializeObject<T>(_cache.GetString(key, ""));
        }

        private bool PutString(string key, object value)
        {
            return _cache.Edit().PutString(key, JsonConvert.SerializeObject(value)).Commit();
        }

        private bool PutBoolean(string key, bool value)
        {
            return _cache.Edit().PutBoolean(key, value).Commit();
        }
    }
}
