/*
 * Smooths the range values and invalidates intensities of one decompressed P20 scan line using the
 * three lines on each side of it. Constructors set the saturation and artifact flags, an SNR
 * threshold and a window sizing preset, which SetFilterParameters turns into minimum and maximum
 * window sizes. FilterLine walks the center line point by point: points failing the SNR,
 * saturation or artifact checks lose their intensity, and non-artifact points get a new range from
 * GetOptimalFilterSize, GetWeightingMatrix, CreateMaterialMatrix and CalculateRange in that order.
 * The result is a shallow copy of the center line carrying the new Range and Intensity arrays.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using Alrinor.Scanning.Measurement;

namespace Alrinor.Scanning.Measurement
{
    /// <summary>
    /// Applies the filter values defined in the P20 Pre-Process filter to the decompressed P20 data.
    /// The filter values need to be set within the filter logic.
    /// </summary>
    public class P20DataFilter
    {
        /// <summary>
        /// The size of the filtering window
        /// </summary>
        public const int MovingFilterSize = 7;


        /// <summary>
        /// The position of the line to be filtered
        /// </summary>
        public const int CenterIdx = 3;

        /// <summary>
        /// Minimum SNR a point needs to keep its intensity and to be averaged as a neighbour; it
        /// stays 0 unless the parameterless constructor finds a configuration file whose third item
        /// is true, which sets it to 5.
        /// </summary>
        private readonly byte _snrDensity = 0;

        /// <summary>
        /// Controls only intensity invalidation in FilterLine; CreateMaterialMatrix leaves
        /// overflowed neighbours out of the range average whether or not this flag is set.
        /// </summary>
        private readonly bool _filterSaturated;
        /// <summary>
        /// Gates the artifact branch in FilterLine; artifact-flagged neighbours are excluded from
        /// averaging regardless of this flag.
        /// </summary>
        private readonly bool _filterArtifact;
        
        /// <summary>
        /// These three are written only by SetFilterParameters; without the moving filter
        /// FilterLine uses _maxFilterSize for every point and never reads _minFilterSize.
        /// </summary>
        private bool _useMovingFilter;
        private FilterSize _maxFilterSize;
        private FilterSize _minFilterSize;

        /// <summary>
        /// Creates a P20DataFilter with the default configuration read from a static
        /// configuration file or with default arguments if not found. The configuration file support exists only for manual fiddling purposes.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public P20DataFilter()
        {
            // The file holds a four-item tuple: saturation flag, artifact flag, SNR threshold
            // switch and sizing preset number.
            DataContractSerializer s = new DataContractSerializer(typeof(Tuple<bool, bool, bool, int>));
            // When the file is absent nothing below runs, so all filter fields keep their type
            // defaults and SetFilterParameters is never called.
            if (File.Exists(@"C:\P20FilterConfig.xml"))
            {
                FileStream stream = File.Open(@"C:\P20FilterConfig.xml", FileMode.Open);
                Tuple<bool, bool, bool, int> config = (Tuple<bool, bool, bool, int>)s.ReadObject(stream);
                stream.Close();

                _filterSaturated = config.Item1;
                _filterArtifact = config.Item2;

                if (config.Item3)
                    _snrDensity = 5;

                // Item4 picks a sizing preset; numbers outside 0 to 5 fall into the default
                // branch.
                SetFilterParameters(config.Item4);
            }
        }

        /// <summary>
        /// Initializes the P20 filter object with the supplied values.
        /// </summary>
        /// <param name="filterConfiguration">Enables ADC overflow filtering and artifact filtering</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public P20DataFilter(Tuple<bool, bool, bool, int> filterConfiguration)
        {
            // This constructor takes the saturation and artifact flags from the first two items
            // and applies sizing preset 5; _snrDensity stays 0.
            _filterSaturated = filterConfiguration.Item1;
            _filterArtifact = filterConfiguration.Item2;

            // Preset 5 selects a single-point window with no moving filter, which leaves every
            // range value as it was (see the default branch of GetWeightingMatrix).
            SetFilterParameters(5);
        }

        /// <summary>
        /// Configures the filter parameters of the Filter object to get the desired filter configuration.
        /// </summary>
        /// <param name="filterConfig">Sets the filter parameters</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SetFilterParameters(int filterConfig)
        {
            // Presets: 0 fixed S3; 1 moving S3 to S5; 2 moving S3 to S7; 3 moving S5 to S7; 4
            // fixed S7; 5 fixed S1; any other number behaves like 2.
            switch (filterConfig)
            {
                case 0:
                    {
                        _minFilterSize = FilterSize.S3;
                        _maxFilterSize = FilterSize.S3;
                        _useMovingFilter = false;
                        break;
                    }
                case 1:
                    {
                        _minFilterSize = FilterSize.S3;
                        _maxFilterSize = FilterSize.S5;
                        _useMovingFilter = true;
                        break;
                    }
                case 2:
                    {
                        _minFilterSize = FilterSize.S3;
                        _maxFilterSize = FilterSize.S7;
                        _useMovingFilter = true;
                        break;
                    }
                case 3:
                    {
                        _minFilterSize = FilterSize.S5;
                        _maxFilterSize = FilterSize.S7;
                        _useMovingFilter = true;
                        break;
                    }
                case 4:
                    {
                        _minFilterSize = FilterSize.S7;
                        _maxFilterSize = FilterSize.S7;
                        _useMovingFilter = false;
                        break;
                    }
                case 5:
                    {
                        _minFilterSize = FilterSize.S1;
                        _maxFilterSize = FilterSize.S1;
                        _useMovingFilter = false;
                        break;
                    }
                default:
                    {
                        _minFilterSize = FilterSize.S3;
                        _maxFilterSize = FilterSize.S7;
                        _useMovingFilter = true;
                        break;
                    }
            }
        }

        /// <summary>
        /// Performs a weighted mean filter on the center line of the input lines.
        /// </summary>
        /// <param name="decompressedLines">Input lines</param>
        /// <returns>Filtered line</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public IDecompressedLine FilterLine(IDecompressedLine[] decompressedLines)
        {
            // Needs at least seven input lines ordered so that index 3 is the line to filter;
            // entries past seven are not read, and a line that is not a P20DecompressedLine makes
            // the cast throw InvalidCastException.
            P20DecompressedLine[] lines = new P20DecompressedLine[P20DataFilter.MovingFilterSize];
            for (int i = 0; i < P20DataFilter.MovingFilterSize; i++)
            {
                lines[i] = (P20DecompressedLine)decompressedLines[i];
            }

            P20DecompressedLine centerLine = lines[CenterIdx];

            // Works on copies so the input lines keep their original Range and Intensity while
            // neighbouring points are still being read.
            float[] newR = (float[])centerLine.Range.Clone();
            float[] newI = (float[])centerLine.Intensity.Clone();

            FilterSize currentFilerSize;
            float[,] weightingMatrix, sameMaterialMatrix;
            // Only points with three neighbours on each side are smoothed, so the window i-3..i+3
            // stays in bounds; with 100 points, i runs from 3 to 96.
            for (int i = P20DataFilter.CenterIdx; i < lines[P20DataFilter.CenterIdx].NumPointInLine - CenterIdx; i++)
            {
                // These two checks only invalidate intensity; such a point still gets its range
                // smoothed below unless it is also flagged as an artifact.
                if (centerLine.SNRDomain[i] < _snrDensity)
                    newI[i] = P20DecompressedLine.InvalidIntensity;

                if (centerLine.ADCOverflow[i] && _filterSaturated)
                    newI[i] = P20DecompressedLine.InvalidIntensity;

                // Artifact points take this branch and never get range smoothing, whatever the
                // tests inside decide.
                if (centerLine.ArtifactSNR[i] && _filterArtifact)
                {
                    // From 12.0 upward an artifact point keeps its intensity only when most of its
                    // 7x7 neighbourhood is flagged too.
                    if(centerLine.Range[i] >= 12.0f)
                    {
                        int sum = 0;
                        for (int j = 0; j < P20DataFilter.MovingFilterSize; j++)
                        {
                            for (int k = 0; k < P20DataFilter.MovingFilterSize; k++)
                            {
                                // Here k picks the line and j the column offset; every cell is
                                // counted once, so the loop order does not matter.
                                if (lines[k].ArtifactSNR[i - CenterIdx + j])
                                    sum++;
                            }
                        }
                        // Out of 49 cells, 35 flagged give about 0.714 and keep the intensity,
                        // while 34 give about 0.694 and invalidate it.
                        if (sum / 49.0f < 0.7f)
                            newI[i] = P20DecompressedLine.InvalidIntensity;
                    }
                    else
                    {
                        // Below 12.0 any artifact-flagged point loses its intensity without
                        // looking at neighbours.
                        newI[i] = P20DecompressedLine.InvalidIntensity;
                    }  
                }
          
                else
                {
                    if (_useMovingFilter)
                    {
                        // The SNR picks a size that is then clamped to the preset's bounds; for
                        // example SNR 10 yields S5 from the table, already inside preset 1's S3 to
                        // S5 range.
                        currentFilerSize = GetOptimalFilterSize(centerLine.SNRDomain[i]);
                        if (currentFilerSize < _minFilterSize)
                            currentFilerSize = _minFilterSize;
                        if (currentFilerSize > _maxFilterSize)
                            currentFilerSize = _maxFilterSize;
                    }
                    else
                    {
                        // Fixed presets use the same window size for every point.
                        currentFilerSize = _maxFilterSize;
                    }
                    weightingMatrix = GetWeightingMatrix(currentFilerSize);

                    // The size mask limits which cells may count; CreateMaterialMatrix then keeps
                    // only valid, close-range cells and CalculateRange averages them.
                    sameMaterialMatrix = CreateMaterialMatrix(lines, i, weightingMatrix);
                    newR[i] = CalculateRange(lines, i, sameMaterialMatrix);
                }
            }

            // The first three points have no full window, so only their intensity is checked and
            // their range stays as decompressed.
            for (int i = 0; i < CenterIdx; ++i)
            {
                if (centerLine.SNRDomain[i] < _snrDensity || (centerLine.ADCOverflow[i] && _filterSaturated) || (centerLine.ArtifactSNR[i] && _filterArtifact))
                    newI[i] = P20DecompressedLine.InvalidIntensity;
            }

            // Same intensity-only check for the last three points, counted back from the end of
            // the intensity array.
            for (int i = newI.Length - 1; i >= newI.Length - CenterIdx; --i)
            {
                if (centerLine.SNRDomain[i] < _snrDensity || (centerLine.ADCOverflow[i] && _filterSaturated) || (centerLine.ArtifactSNR[i] && _filterArtifact))
                    newI[i] = P20DecompressedLine.InvalidIntensity;
            }

            // The copy shares all other data with the center line and only receives the two new
            // arrays.
            IDecompressedLine filteredLine = centerLine.ShallowCopy();
            filteredLine.Range = newR;
            filteredLine.Intensity = newI;

            return filteredLine;
        }

        /// <summary>
        /// Determines the filter size based on the SNR.
        /// </summary>
        /// <param name="snr">Input SNR.</param>
        /// <returns> Filter size.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private FilterSize GetOptimalFilterSize(int snr)
        {
            // ThresholdValues must be ascending; the first threshold above the SNR picks the
            // matching size, so SNR 5 gives S7 and SNR 10 gives S5.
            for (int i = 0; i < ThresholdValues.Length; ++i)
            {
                if (snr < ThresholdValues[i])
                    return FiltersizeValues[i];
            }
           
            // SNR 13 and above pass every threshold and get the last entry, S3, which is why
            // FiltersizeValues has one entry more than ThresholdValues.
            return FiltersizeValues[FiltersizeValues.Length - 1];
        }

        /// <summary>
        /// Determines which points of the window belong to the same material as the center point.
        /// </summary>
        /// <param name="lines">Input line.</param>
        /// <param name="n">Position of a single value.</param>
        /// <param name="weightingMatrix">Weighting matrix of the filter size.</param>
        /// <returns> The weighting matrix.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]

        private float[,] CreateMaterialMatrix(P20DecompressedLine[] lines, int n, float[,] weightingMatrix)
        {
            // -1 marks a cell not yet decided; the acceptance test below relies on it to tell
            // untouched cells from ones already zeroed.
            float[,] sameMaterialMatrix = new float[MovingFilterSize, MovingFilterSize];
            for (int i = 0; i < MovingFilterSize; i++)
            {
                for (int j = 0; j < MovingFilterSize; j++)
                {
                    sameMaterialMatrix[j, i] = -1;
                }
            }

            float valueRange = lines[CenterIdx].Range[n];
            // The SNR is cast to byte and used as an index into the 16-entry conversion table, so
            // it has to lie between 0 and 15.
            byte valueSNR = (byte)lines[CenterIdx].SNRDomain[n];
            // The tolerance is five times the converted table value; SNR 12 reads 5.0, giving
            // 0.005 * 5 = 0.025.
            float _proximtyMaterialRange = IntensityToRangeConversion(valueSNR) * 5f;

            for (int i = 0; i < MovingFilterSize; i++)
            {
                for (int j = 0; j < MovingFilterSize; j++)
                {
                    // A neighbour is accepted only if it is still undecided, meets the SNR
                    // threshold, is neither artifact nor overflowed, lies inside the size mask and
                    // its range differs from the center by less than the tolerance.
                    if (sameMaterialMatrix[j, i] == -1 &&
                        lines[j].SNRDomain[n - CenterIdx + i] >= _snrDensity &&
                        !lines[j].ArtifactSNR[n - CenterIdx + i] &&
                        !lines[j].ADCOverflow[n - CenterIdx + i] &&
                        weightingMatrix[j, i] > 0f &&
                        Math.Abs(lines[j].Range[n - CenterIdx + i] - valueRange) < _proximtyMaterialRange)
                    {
                        sameMaterialMatrix[j, i] = 1f;
                    }
                    else
                    {
                        sameMaterialMatrix[j, i] = 0f;
                        // Rejecting a cell also rejects its point reflection through the center,
                        // and a cell already zeroed fails the -1 test; so a cell ends at 1 only
                        // when it and its mirror both pass, keeping the average balanced around
                        // the center.
                        sameMaterialMatrix[6 - j, 6 - i] = 0f;
                    }
                }
            }
            // The center is forced to 1 even when its own checks fail, which guarantees
            // CalculateRange a nonzero divisor.
            sameMaterialMatrix[CenterIdx, CenterIdx] = 1f;
            return sameMaterialMatrix;
        }

        /// <summary>
        /// Determines the range value based on the weighting matrix.
        /// </summary>
        /// <param name="lines">Input line.</param>
        /// <param name="n">Position of a single value.</param>
        /// <param name="sameMaterialMatrix"> Weighting matrix.</param>
        /// <returns>The new range value.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private float CalculateRange(P20DecompressedLine[] lines, int n, float[,] sameMaterialMatrix)
        {
            float newRange = 0f;
            float sum = 0f;
            for (int i = 0; i < MovingFilterSize; i++)
            {
                for (int j = 0; j < MovingFilterSize; j++)
                {
                    // Matrix entries are 0 or 1, so this is a plain mean of the accepted ranges.
                    newRange += lines[j].Range[n - CenterIdx + i] * sameMaterialMatrix[j, i];
                    sum += sameMaterialMatrix[j, i];
                }
            }

            // sum is at least 1 because the center is always accepted; accepted ranges 10.0, 10.2
            // and 10.4 give 30.6 / 3 = 10.2.
            return newRange / sum;
        }

        /// <summary>
        /// Converts an intensity to range value.
        /// </summary>
        /// <param name="intensity">Input intensity value</param>
        /// <returns>The converted range</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static float IntensityToRangeConversion(byte intensity)
        {
            // Table entries are divided by 1000, so index 0 gives 0.017 and index 15 gives 0.001.
            return _intensityToRangeValues[intensity] / 1000.0f;
        }

        /// <summary>
        /// Determines the weighting matrix weighting all points equally.
        /// </summary>
        /// <param name="filterSize">Filter size.</param>
        /// <returns>Weighting matrix</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static float[,] GetWeightingMatrix(FilterSize filterSize)
        {
            // Each mask is 7x7 with a centered square of ones of the named size; a cell with
            // weight 0 can never be accepted in CreateMaterialMatrix.
            switch (filterSize)
            {
                case FilterSize.S7:
                    return new float[,]
                    {
                        {1f, 1f, 1f, 1f, 1f, 1f, 1f},
                        {1f, 1f, 1f, 1f, 1f, 1f, 1f},
                        {1f, 1f, 1f, 1f, 1f, 1f, 1f},
                        {1f, 1f, 1f, 1f, 1f, 1f, 1f},
                        {1f, 1f, 1f, 1f, 1f, 1f, 1f},
                        {1f, 1f, 1f, 1f, 1f, 1f, 1f},
                        {1f, 1f, 1f, 1f, 1f, 1f, 1f}
                    };

                case FilterSize.S5:
                    return new float[,]
                    {
                        {0f, 0f, 0f, 0f, 0f, 0f, 0f},
                        {0f, 1f, 1f, 1f, 1f, 1f, 0f},
                        {0f, 1f, 1f, 1f, 1f, 1f, 0f},
                        {0f, 1f, 1f, 1f, 1f, 1f, 0f},
                        {0f, 1f, 1f, 1f, 1f, 1f, 0f},
                        {0f, 1f, 1f, 1f, 1f, 1f, 0f},
                        {0f, 0f, 0f, 0f, 0f, 0f, 0f}
                    };

                case FilterSize.S3:
                    return new float[,]
                    {
                        {0f, 0f, 0f, 0f, 0f, 0f, 0f},
                        {0f, 0f, 0f, 0f, 0f, 0f, 0f},
                        {0f, 0f, 1f, 1f, 1f, 0f, 0f},
                        {0f, 0f, 1f, 1f, 1f, 0f, 0f},
                        {0f, 0f, 1f, 1f, 1f, 0f, 0f},
                        {0f, 0f, 0f, 0f, 0f, 0f, 0f},
                        {0f, 0f, 0f, 0f, 0f, 0f, 0f}
                    };

                default:
                    {
                        // S1 and any other size keep only the center cell, so CalculateRange
                        // returns the center's own range unchanged.
                        float[,] sameMaterialMatrix = new float[MovingFilterSize, MovingFilterSize];
                        sameMaterialMatrix[CenterIdx, CenterIdx] = 1f;
                        return sameMaterialMatrix;

                    }
            }
        }

        /// <summary>
        /// Conversion table from intensity to range.
        /// </summary>
        private static readonly float [] _intensityToRangeValues = {17.0f, 
                                                                16.0f, 
                                                                15.0f, 
                                                                14.0f, 
                                                                13.0f, 
                                                                12.0f, 
                                                                11.0f, 
                                                                10.0f, 
                                                                 9.0f, 
                                                                 8.0f, 
                                                                 7.0f, 
                                                                 6.0f, 
                                                                 5.0f, 
                                                                 3.5f,
                                                                 2.0f,
                                                                 1.0f };

        /// <summary>
        /// Sets the SNR threshold values.
        /// Must be ordered ascending for the algorithm to work properly
        /// </summary>
        private static readonly byte [] ThresholdValues = { 9, 13 };

        /// <summary>
        /// The filter size to be set according to the threshold values.
        /// The filter size must be set in the order of the threshold values.
        /// </summary>
        private static readonly FilterSize [] FiltersizeValues = { FilterSize.S7, FilterSize.S5, FilterSize.S3 };
    }
   
   
}
