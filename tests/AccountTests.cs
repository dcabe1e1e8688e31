/*
 * Checks signing in and out through the ribbon's connect button against the server that Host
 * starts, that a blank or wrong token is refused, and that the REST client reports server errors
 * on its result instead of throwing. The two sign-in tests call Host.SignOut first, so neither
 * depends on the token or subscription an earlier test left.
 */
using System.Linq;
using System.Threading.Tasks;
using Stratosphere.Api;
using Xunit;

namespace Stratosphere.Tests
{
    public class AccountTests : HostTest
    {
        [Fact]
        public void SignInWithTheShippedTokenThenSignOut()
        {
            Host.SignOut();
            // The typing task is started before the click, so it can answer the dialog the click
            // opens; Wait then rethrows anything that went wrong while answering.
            var typing = User.SignIn(Host.Token);
            Host.App.Click("btnConnect");
            typing.Wait();

            Assert.True(GlobalClass.IsLoggedIn());
            // The shipped token belongs to acct1001 in the data file, so the account read after
            // sign-in must be that one.
            Assert.Equal("acct1001", GlobalClass.GetAccount().Id);
            Assert.Equal("Sign Out", Host.App.Label(Host.App.Control("btnConnect")));

            // A second click on the same button signs out, so its label turns back to Sign In.
            Host.App.Click("btnConnect");
            Assert.Equal("Sign In", Host.App.Label(Host.App.Control("btnConnect")));
        }

        [Theory]
        [InlineData("")]
        [InlineData("wrongtoken")]
        public void ABlankOrWrongTokenIsRefusedAndTheDialogStays(string token)
        {
            Host.SignOut();
            // The task types the token, presses OK, and then presses Cancel on the message that
            // follows. It gives true only if closing that message brings back the same token
            // dialog, meaning the refusal left the dialog open.
            var typing = Task.Run(() =>
            {
                var dialog = User.TypeToken(token);
                var message = User.Answer(f => Example.Windows.Press(f, "OK"), dialog);
                return User.Answer(f => Example.Windows.Press(f, "Cancel"), message) == dialog;
            });
            Host.App.Click("btnConnect");

            Assert.True(typing.Result);
            Assert.False(GlobalClass.IsLoggedIn());
        }

        [Fact]
        public void RestErrorsComeBackAsRestException()
        {
            // The server answers a wrong token with 401, and Status holds that code as text.
            Assert.Equal("401", new StratosphereRestClient("wrongtoken").GetAccount().RestException.Status);
            // A project id that is not in the caller's account gets a 404 whose code is not_found.
            Assert.Equal("not_found", new StratosphereRestClient(Host.Token).GetProject("nosuchproject").RestException.Code);
        }
    }
}
