using System;
using System.Linq;
using System.Threading.Tasks;
using Galsarel.App.Common.Thermostat;
using Galsarel.Stubs.Cloud;
using RESTsrv.Client;
using Xamarin.Forms;
using Xunit;

namespace Galsarel.Tests
{
    /// <summary>
    /// The REST client's jobs through cClientREST against the cloud stand-in on a free loopback port.
    /// </summary>
    public class CloudTests : FormsTest, IDisposable
    {
        readonly CloudServer _server = new CloudServer();

        public CloudTests()
        {
            _server.Load("""{ "Users": [ { "Email": "anna@example.com", "Password": "pw1" }, { "Email": "bruno@example.com", "Password": "pw2" } ] }""");
            string url = "http://127.0.0.1:" + _server.Start(0);
            Environment.SetEnvironmentVariable("GALSAREL_API_URL", url);
            Environment.SetEnvironmentVariable("GALSAREL_PROBE_URL", url + "/outofservice.json");
            Utils.SetApiUrlsAndConstants("Production");
        }

        public new void Dispose()
        {
            _server.Stop();
            Environment.SetEnvironmentVariable("GALSAREL_API_URL", null);
            base.Dispose();
        }

        static async Task<cClientREST> LogIn(string user, string password)
        {
            cLoginResult login = await new cClientREST("CRO").LoginUser(user, password, "");
            Assert.Equal(cLoginResult.enResultCode.Logged, login.ResultCode);
            return new cClientREST("CRO", login.Token);
        }

        [Fact]
        public async Task LoginGivesATokenOnlyForTheRightPassword()
        {
            cClientREST client = new cClientREST("CRO");
            Assert.Equal(cLoginResult.enResultCode.InvalidPassword, (await client.LoginUser("anna@example.com", "pw2", "")).ResultCode);
            Assert.Equal(cLoginResult.enResultCode.Unauthourized, (await client.LoginUser("carla@example.com", "pw1", "")).ResultCode);

            cClientREST anna = await LogIn("anna@example.com", "pw1");
            Assert.Equal("anna@example.com", (await anna.GetUserInfo()).UserData.Email);
        }

        [Fact]
        public async Task AnAccountIsCreatedOncePerEmail()
        {
            cUser user = new cUser { Email = "carla@example.com", Name = "Carla" };
            Assert.Equal(cClientREST.enCreateUserResult.UserCreated, await new cClientREST("CRO").CreateUser(user));
            Assert.Equal(cClientREST.enCreateUserResult.EmailAlreadyUsed, await new cClientREST("CRO").CreateUser(user));
        }

        [Fact]
        public async Task ACreatedPlantIsListedWithItsGateway()
        {
            cClientREST anna = await LogIn("anna@example.com", "pw1");
            cPlantCreationResult plant = await anna.PlantCreation(new cPlantCreationData { PlantName = "Home", Lat = 45.5, Lng = 9.25 });
            Assert.Equal(cPlantCreationResult.enResultCode.Created, plant.ResultCode);
            cCreateGatewayResult gateway = await anna.CreateGateway(int.Parse(plant.PlantId), "00:03:50:00:00:01");
            Assert.Equal(cCreateGatewayResult.enResultCode.Created, gateway.ResultCode);

            cGetPlantsGateways listed = (await anna.GetUserPlantsGateways()).PlantsGatewaysData.Single();
            cGatewayInfos listedGateway = listed.PlantInfo[0].gatewayList.Single();
            Assert.Equal("Home", listed.PlantName);
            Assert.Equal("45.5", listed.PlantInfo[0].Lat);
            Assert.Equal(gateway.GatewayId.ToString(), listedGateway.GatewayID);
            Assert.Equal("00:03:50:00:00:01", listedGateway.GatewayInfo[0].MacAddress);
            Assert.Equal(gateway.TemporaryToken, listedGateway.GatewayInfo[0].PswOpen);
        }

        [Fact]
        public async Task AnAcceptedInvitationSharesThePlant()
        {
            cClientREST anna = await LogIn("anna@example.com", "pw1");
            int plantId = int.Parse((await anna.PlantCreation(new cPlantCreationData { PlantName = "Home" })).PlantId);
            cCreateInvitationResult invitation = await anna.CreateInvitation(plantId, "bruno@example.com");
            Assert.Equal(cCreateInvitationResult.enResultCode.Created, invitation.ResultCode);

            cClientREST bruno = await LogIn("bruno@example.com", "pw2");
            Assert.Empty((await bruno.GetUserPlants()).PlantData);
            cViewUsersInvitation received = (await bruno.ViewUserInvitation()).InvitaitonData.Single();
            Assert.Equal(invitation.InvitationId, received.InvitationId);
            Assert.Equal(cClientREST.enAcceptInvitation.Success, await bruno.AcceptInvitation(received.PlantId, received.InvitationId));

            Assert.Equal("Home", (await bruno.GetUserPlants()).PlantData.Single().PlantName);
            Assert.Equal(cCreateInvitationResult.enResultCode.AlreadyConnected, (await anna.CreateInvitation(plantId, "bruno@example.com")).ResultCode);
        }
    }
}
