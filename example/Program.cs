using System;

// Imposta ogni argomento come identità Cloud e stampa quella letta dal License Manager
foreach (var arg in args)
{
	TordaVel.TordaVel.SetClientIdentityStringForCloudLicense(arg);
	Console.WriteLine(TordaVel.TordaVel.GetCurrentIdentityStringForCloudLicense() ?? "(no cloud identity)");
}
