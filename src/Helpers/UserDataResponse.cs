/*
 * The user profile that LocalData.GetUserData deserializes from stored JSON. It carries identity
 * fields, camera quality and size settings, token expiry and the user's customers.
 */
using System;
using System.Collections.Generic;
using TalvoLin.Context;

namespace TalvoLin.Droid.Helpers
{
    public class UserDataResponse
    {
        public string Username { get; set; }
        public string UserEmail { get; set; }
        public string UserId { get; set; }
        public int CameraQuality { get; set; }
        
        public int CameraWidth { get; set; }
        
        public int CameraHeight { get; set; }

        public DateTime TokenExpire { get; set; }

        public List<Customer> Customers { get; set; }
        
    }
}
