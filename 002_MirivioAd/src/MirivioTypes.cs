/*
 * Data types for the ad bridge's calls: an error holds a code and a message, a request holds a
 * slot id, and the others are empty markers.
 */
namespace Mirivio.Ad
{
    public sealed class MirivioPlatformInitOptions { }

    public sealed class MirivioInitResult { }

    public sealed class MirivioError
    {
        public int Code { get; set; }
        public string Message { get; set; }
    }

    public sealed class MirivioAdRequest
    {
        public string SlotId { get; set; }
    }

    public sealed class MirivioPlatformAdHandle { }

    public sealed class MirivioAdShowOptions { }

    public sealed class MirivioRewardVerificationEventArgs { }
}
