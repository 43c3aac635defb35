// Stand-in for the product's licence server, which can't be reached from here: it refuses
// every registration code.
namespace Ixlerex.Licensing
{
	public class RegistrationServer
	{
		public static bool Validate(string registrationCode)
		{
			return false;
		}
	}
}
