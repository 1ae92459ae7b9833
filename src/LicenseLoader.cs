using Aspose.Words;

namespace Ixtevo.Objectif.Components.DocumentComposerComponent.DocumentComposer
{
	internal static class LicenseLoader
	{
		private static License License { get; set; }

		/// <summary>
		/// A new License is created and applied on every call. The file is resolved by name only,
		/// so it must be deployed next to the binaries.
		/// </summary>
		internal static void EnsureLicenseIsLoaded()
		{
			//Aspose now uses the name rather then the path of the lic file. 
			//The lic file must still be in the bin folder but no full path is required anymore.
			License = new License();
			License.SetLicense("Aspose.Total.lic");
		}
	}
}
