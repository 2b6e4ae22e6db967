// The login scene starts under the host and a command reaches a script.
using Xunit;

namespace Tests
{
	public class HostTests
	{
		[Fact]
		public void LoginSceneStartsAndAnswersScreenAndTap()
		{
			using (var play = new Play())
			{
				Assert.Equal("Login", play.Scene);
				var output = play.Do("wait 3", "screen");
				Assert.Contains("Canvas/ProfilePanel/LoginPanel/InputPanel/Username/Field/Placeholder: ", output);
				output += play.Do("tap LoginManager.SubmitLogin", "show Canvas/ProfilePanel/LoginPanel/InputPanel/Username/ErrorField");
				Assert.Contains("is required", output);
				Play.NoExceptions(output);
			}
		}
	}
}
