namespace IXVEVO.Sda.Common
{
    /// <summary>
    /// Verifies the signature of files.
    /// </summary>
    public interface IMsiVerifier
    {
        /// <summary>
        /// Validates the authenticode signature of the specified file.
        /// </summary>
        /// <param name="fileName">The file name of the file to verify.</param>
        /// <returns><c>true</c> if the file is signed and the signature could be verified, otherwise <c>false</c>.</returns>
        bool ValidateFile(string fileName);
    }
}
