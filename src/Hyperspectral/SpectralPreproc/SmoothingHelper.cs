/*
 * Declares an internal class with no members in the spectral preprocessing namespace.
 */
using System.Numerics;

namespace Hyperspectral.SpectralPreproc
{
    class SmoothingHelper
    {
    }
}
