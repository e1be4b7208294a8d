// Stands in for the cloud REST service's store: the users, plants, gateways, devices, push
// registrations and invitations it holds, named by the fields the client (018 cClientREST) reads.
// A seed file is this class in JSON.
using System;
using System.Collections.Generic;

namespace Galsarel.Stubs.Cloud
{
    public class CloudState
    {
        public List<CloudUser> Users = new List<CloudUser>();
        public List<CloudPlant> Plants = new List<CloudPlant>();
        /// <summary>The places the geocoding service knows.</summary>
        public List<CloudPlace> Places = new List<CloudPlace>();
        public int ContractVersion = 1;
        public bool CloudOutOfService, MqttOutOfService;
    }

    public class CloudUser
    {
        public int ID;
        public string Email = "", Password = "", Name = "", Surname = "", Country = "", Address = "", CAP = "", City = "", Province = "", Note = "";
        public int Agreement, PrivacyCalravia, PrivacyTerzi, PrivacySatisfaction, PrivacyProfiling, PrivacyMarketing, PrivacyGeolocalization, GoogleAnalytics, ContractRev;
        // Wrong passwords in a row, and the end of the lockout they lead to.
        public int FailedLogins;
        public DateTime DisabledUntil;
        // A password past its date: the login answers 209 until it is changed.
        public bool PasswordExpired;
        // The external identity (its e-mail, or the token of the sign-in that linked it) the account is linked with; none when empty.
        public string Federation = "";
    }

    public class CloudPlant
    {
        public int PlantId, Enabled = 1, GeolocEnable, Threshold;
        public string PlantName = "", Address = "", City = "", Province = "", CAP = "", Country = "";
        public double Lat, Lng;
        /// <summary>E-mails of the plant's users.</summary>
        public List<string> Users = new List<string>();
        public List<CloudGateway> Gateways = new List<CloudGateway>();
        public List<CloudDevice> Devices = new List<CloudDevice>();
        public List<CloudInvitation> Invitations = new List<CloudInvitation>();
        public List<CloudNotification> Notifications = new List<CloudNotification>();
        /// <summary>The weather at the plant, when the weather service knows it.</summary>
        public CloudWeather Weather;
    }

    /// <summary>The current weather: its condition code and icon, temperature (Celsius) and humidity (%).</summary>
    public class CloudWeather
    {
        public int Id, Humidity;
        public string Icon = "";
        public double Temp;
    }

    /// <summary>A place of the geocoding service: its formatted address and position.</summary>
    public class CloudPlace
    {
        public string Address = "";
        public double Lat, Lng;
    }

    public class CloudGateway
    {
        public int GatewayId;
        public string MacAddress = "", Description = "", PswOpen = "";
    }

    public class CloudDevice
    {
        public int UserGeolocId;
        public string UserName = "", DeviceName = "", DeviceDescription = "", RegistrationId = "", Enable = "", InOut = "", Provider = "";
    }

    public class CloudInvitation
    {
        public int InvitationId;
        public string Email = "";
    }

    /// <summary>A push registration, or an e-mail one when Email is set.</summary>
    public class CloudNotification
    {
        public int PushNotifId;
        public string Provider, RegistrationId, DeviceName, Email, NotificationType;
    }
}
