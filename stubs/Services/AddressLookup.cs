// Stand-in for the postcode address lookup service: GET find/{postcode}?api-key= answers the
// latitude, longitude and addresses of that postcode from addresses.json; an unknown postcode is 404.
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using TalvoLin.Droid.Helpers;

namespace TalvoLin.Stubs
{
    public static class AddressLookup
    {
        public static void Map(WebApplication app)
        {
            var postcodes = JsonConvert.DeserializeObject<Dictionary<string, Api.PostcodeData>>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "addresses.json")));
            app.MapGet("/find/{postcode}", (string postcode) =>
                postcodes.TryGetValue(postcode.Replace(" ", "").ToUpper(), out var data)
                    ? Results.Content(JsonConvert.SerializeObject(data), "application/json")
                    : Results.NotFound(new { Message = "Postcode not found" }));
        }
    }
}
