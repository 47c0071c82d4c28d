// Not a stand-in: lets the tests construct the stand-ins' local profiles (SignedInGamer) directly.
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Brimstone.Tests")]
