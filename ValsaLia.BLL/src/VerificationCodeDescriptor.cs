/*
 * Holds a verification code with its session ID and the time it was built.
 */
namespace ValsaLia.BLL
{
    using System;

    [Serializable]
    internal class VerificationCodeDescriptor
    {
        public string SessionId { get; set; }

        public string Code { get; set; }

        public DateTime BuildDate { get; set; }
    }
}
