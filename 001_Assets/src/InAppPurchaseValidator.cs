
/*
 * Provides a static purchase validation entry point whose Validate method returns true for any
 * message and game state id.
 */
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;



//=========================================================================
public class InAppPurchaseValidator : InAppPurchaseValidatorBase
{
	
	//---------------------------------------------------------------------------
	public static bool Validate(DEObjectData message, int gameStateId)
	{
		return true;
	}
	
}
