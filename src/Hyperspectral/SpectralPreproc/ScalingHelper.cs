/*
 * Declares an internal class with no members in the spectral preprocessing namespace.
 */
using System.Collections.Concurrent;
using System.Numerics;

namespace Hyperspectral.SpectralPreproc
{
    class ScalingHelper
    {
    }
}
