// Stand-in for the identity provider module (IdentityProvidor.dll). DocumentCaptureCore's
// AppEnvironment creates a Providor and compares the module's public key token with the authorised
// one. This assembly is not signed, so it has no token and premium mode stays off.
namespace IdentityProvidor
{
    public class Providor
    {
    }
}
