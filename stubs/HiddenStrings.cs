// Stand-in for the obfuscator's table of hidden strings, which is not part of these sources.
// It decodes nothing: every index gives an empty string, so the texts stay hidden and the
// callers (Helper) run with empty pieces in their place.
namespace quAV40afcPJlhTlRN5
{
    internal static class p2GAN7oACWCJ0asQo0
    {
        internal static string RO5dcG2bAE(int index)
        {
            return string.Empty;
        }
    }
}
