namespace IXVEVO.Sda.Common
{
    /// <summary>
    /// Interface for finding, verifying and installing a file
    /// </summary>
    public interface ISdaSoftwareLoader
    {
        /// <summary>
        /// Finds the installation file product ID.
        /// </summary>
        /// <param name="path">The path to search for files.</param>
        /// <returns>Name of the first file found in the directory.</returns>
        string FindInstallFile(string path);

        /// <summary>
        /// Finds the install file with the specified part in the name.
        /// </summary>
        /// <param name="path">The path to search in.</param>
        /// <param name="partialFilename">Part of the filename to search for.</param>
        /// <returns>Name of the first file found with that name pattern in the directory</returns>
        string FindInstallFile(string path, string partialFilename);

        /// <summary>
        /// Verifies that the file has an Authenticode signature - and that it came from IXVEVO
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <returns><c>true</c> if signature matches the file given, <c>false</c> otherwise.</returns>
        bool VerifyFileSignature(string fileName);

        /// <summary>
        /// Installs the file - verifies it is not installed already.
        /// </summary>
        /// <param name="fileName">Name of the file to be installed.</param>
        /// <returns><c>true</c> if file is installed, <c>false</c> otherwise</returns>
        bool InstallFile(string fileName);

        /// <summary>
        /// Uninstalls the package.
        /// </summary>
        /// <param name="productCode">The product code.</param>
        void UninstallPackage(string productCode);
    }
}
