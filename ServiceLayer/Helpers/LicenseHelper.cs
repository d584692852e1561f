using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Xml;

namespace ServiceLayer.Helpers;

public static class LicenseHelper
{
	/// <summary>
	/// Verify Xml with public key
	/// </summary>
	/// <param name="Doc"></param>
	/// <param name="Key"></param>
	/// <returns></returns>
	public static LicenseVerificationResult VerifyXml(XmlDocument Doc, RSA Key)
	{
		var verificationResult = new LicenseVerificationResult();
		try
		{
			if (Doc == null)
			{
				verificationResult.Result = "License could not be read, missing element: \"Doc\"";
				verificationResult.IsValid = false;
				return verificationResult;
			}
			if (Key == null)
			{
				verificationResult.Result = "License could not be read, missing element: \"Key\"";
				verificationResult.IsValid = false;
				return verificationResult;
			}

			// Create a new SignedXml object and pass it the XML document class.
			var signedXml = new SignedXml(Doc);
			// Find the "Signature" node and create a new XmlNodeList object.
			var nodeList = Doc.GetElementsByTagName("Signature");
			// Fail if no signature was found.
			if (nodeList.Count <= 0)
			{
				verificationResult.Result = "License could not be read, missing signature";
				verificationResult.IsValid = false;
				return verificationResult;
			}
			// Only one signature is loaded and checked, so a file with a second signature is
			// rejected outright.
			if (nodeList.Count >= 2)
			{
				verificationResult.Result = "License could not be read, more than one signature found in license file";
				verificationResult.IsValid = false;
				return verificationResult;
			}

			// Load the signature node.
			signedXml.LoadXml((XmlElement)nodeList[0]);

			// Check the signature and return the result.
			if (!signedXml.CheckSignature(Key))
			{
				verificationResult.Result = "License signature is invalid";
				verificationResult.IsValid = false;
				return verificationResult;
			}

			verificationResult.Result = "License signature is valid";
			verificationResult.IsValid = true;
			return verificationResult;
		}
		catch (Exception e)
		{
			verificationResult.Result = e.Message;
			verificationResult.IsValid = false;
			return verificationResult;
		}
	}
}

public class LicenseVerificationResult
{
	public bool IsValid { get; set; }
	public string? Result { get; set; }
}
