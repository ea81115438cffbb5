/*
 * Chooses whether resolution is taken at the object distance or at a fixed distance.
 */
using System;

namespace Alrinor.Scanning.Measurement
{
    public enum ResolutionReferenceDistance
    {
        Object,
        Fixed
    }
}
