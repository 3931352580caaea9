/*
 * Extension helpers for number formatting, clamping, powers, vector rounding, bounds ratios and
 * array searching, plus audio playback gated by the sound and music settings in
 * main.instance.stats.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace PFExtensions
{
    public static class PFExtension
    {
        /// <summary>
        /// When truncation is on, trailing zeros are stripped and then a left-over trailing dot,
        /// e.g. "1.500" becomes "1.5" and "2.000" becomes "2." and then "2".
        /// </summary>
        public static string ToString(this float input, string format, bool truncateZeroesAtEnd)
        {
            string result = input.ToString(format);
            if (truncateZeroesAtEnd == false)
            {
                return result;
            }

            char[] resultInChars = result.ToCharArray();
            while (resultInChars[resultInChars.Length - 1] == '0' && resultInChars[resultInChars.Length - 1] != '.')
            {
                char[] innerArr = new char[resultInChars.Length - 1];
                Array.Copy(resultInChars, innerArr, resultInChars.Length - 1);
                resultInChars = innerArr;
            }

            if (resultInChars[resultInChars.Length - 1] == '.')
            {
                char[] innerArr = new char[resultInChars.Length - 1];
                Array.Copy(resultInChars, innerArr, resultInChars.Length - 1);
                resultInChars = innerArr;
            }

            return new string(resultInChars);
        }

        /// <summary>
        /// Min caps the value at `to`, then Max raises it to `from`: in [0, 3], 5 gives 3 and -1
        /// gives 0. If from is greater than to, the result is always from.
        /// </summary>
        public static float ToLimited(this float input, float from, float to)
        {
            return Mathf.Max(from, Mathf.Min(to, input));
        }

        public static float Pow(this float input, float n)
        {
            return Mathf.Pow(input, n);
        }

        public static float Pow(this float input, int n)
        {
            return Mathf.Pow(input, n);
        }

        public static Vector3 Round(this Vector3 input)
        {
            return new Vector3(Mathf.Round(input.x), Mathf.Round(input.y), Mathf.Round(input.z));
        }

        /// <summary>
        /// Returns the larger of the width and height ratios of `bounds` to `input`, e.g. input 2x4
        /// and bounds 6x6 give max(3, 1.5) = 3.
        /// </summary>
        public static float ScaleDiff(this Bounds input, Bounds bounds)
        {
            float diffWidth = bounds.size.x / input.size.x;
            float diffHeght = bounds.size.y / input.size.y;

            return (Mathf.Max(diffWidth, diffHeght));
        }

        /// <summary>
        /// Compares each element with Equals and collects the matching positions in ascending
        /// order, e.g. {1, 2, 1} searched for 1 gives {0, 2}; no match gives an empty array.
        /// </summary>
        public static int[] AllIndexesOf<T>(this T[] input, T elem)
        {
            var tmpList = new List<int>();
            for (int i = 0; i < input.Length; i++ )
            {
                if (input[i].Equals(elem))
                {
                    tmpList.Add(i);
                }
            }

            return tmpList.ToArray();
        }

        /// <summary>
        /// Plays only when sound is enabled and the clip is not null, routing to the volume
        /// overload at full volume.
        /// </summary>
        public static void PlaySFX(this AudioSource source, AudioClip clip)
        {
            if (main.instance.stats.IsSoundEnabled == true && clip != null)
            {
                PlaySFX(source, clip, 1.0f);
            }
        }

        /// <summary>
        /// Plays the source's own assigned clip as a one-shot.
        /// </summary>
        public static void PlaySFX(this AudioSource source)
        {
            PlaySFX(source, source.clip);
        }

        public static void PlaySFX(this AudioSource source, AudioClip clip, float volume)
        {
            if (main.instance.stats.IsSoundEnabled == true && clip != null)
            {
                source.PlayOneShot(clip, volume);
            }
        }

        /// <summary>
        /// Playback starts even when music is disabled; the track then keeps running muted instead
        /// of being stopped.
        /// </summary>
        public static void PlayMusic(this AudioSource source, AudioClip clip)
        {
            source.clip = clip;
            source.Play();
            source.mute = !main.instance.stats.IsMusicEnabled;
        }
    }
}
