namespace VisionExchangeApp.Services.VisionExchangeAPI
{
    /// <summary>
    /// Available http method for api.
    /// </summary>
    public enum MMethod
    {
        /// <summary>Get.</summary>
        GET,

        /// <summary>Post.</summary>
        POST,

        /// <summary>Put.</summary>
        PUT,

        /// <summary>Delete.</summary>
        DELETE,
    }
}
