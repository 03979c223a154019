namespace MTPO
{

    // Error codes reported from main application (second phase of conversion)

    public enum EMainError
    {
        Success = 0,
		/// <summary>
		/// Conversion succeeded but Word substituted at least one font; WordConversion returns 1 in
		/// that case.
		/// </summary>
		SuccessFontSubstitution = 1,
        CommandError = 100,
        ProcessError = 200,
        FileOpenError = 201,
        NotActivatedError = 202,
        TimeOutError = 203,
        /// <summary>
        /// Value 204 is not defined.
        /// </summary>
        PasswordProtectedError = 205,
        MSOfficeNFError = 300,
        OOoNFError = 350,
        UnknownError = 401
    }
}
