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
            var typing = User.SignIn(Host.Token);
            Host.Ribbon.btnConnect_Click(Host.Control("btnConnect"));
            typing.Wait();

            Assert.True(GlobalClass.IsLoggedIn());
            Assert.Equal("acct1001", GlobalClass.GetAccount().Id);
            Assert.Equal("Sign Out", Host.Ribbon.btnConnect_getLabel(Host.Control("btnConnect")));

            Host.Ribbon.btnConnect_Click(Host.Control("btnConnect"));
            Assert.Equal("Sign In", Host.Ribbon.btnConnect_getLabel(Host.Control("btnConnect")));
        }

        [Theory]
        [InlineData("")]
        [InlineData("wrongtoken")]
        public void ABlankOrWrongTokenIsRefusedAndTheDialogStays(string token)
        {
            Host.SignOut();
            var typing = Task.Run(() =>
            {
                var dialog = User.Answer(f =>
                {
                    f.Controls["txtToken"].Text = token;
                    User.Click(f, "btnOK");
                });
                var message = User.Answer(f => f.Close(), dialog);
                return User.Answer(f => User.Click(f, "btnCancel"), message) == dialog;
            });
            Host.Ribbon.btnConnect_Click(Host.Control("btnConnect"));

            Assert.True(typing.Result);
            Assert.False(GlobalClass.IsLoggedIn());
        }

        [Fact]
        public void RestErrorsComeBackAsRestException()
        {
            Assert.Equal("401", new StratosphereRestClient("wrongtoken").GetAccount().RestException.Status);
            Assert.Equal("not_found", new StratosphereRestClient(Host.Token).GetProject("nosuchproject").RestException.Code);
        }
    }
}
