// Stand-in for Velretra.Base.Setting: the same setting types and defaults, with a fixed list of
// movie resolutions (480p, 720p, 1080p).
using System.Collections.Generic;

namespace Velretra.Base.Setting
{
    public enum ShortcutKeyAppVariant
    {
        Fix,
        KeyAssignment,
        Teams
    }

    public class MovieResolution
    {
        public MovieResolution(int height)
        {
            Height = height;
        }

        public static List<MovieResolution> AvailableResolutions { get; } = new List<MovieResolution>
        {
            new MovieResolution(480),
            new MovieResolution(720),
            new MovieResolution(1080)
        };

        public int Height { get; }

        public override string ToString()
        {
            return Height + "p";
        }
    }

    public static class DefaultSetting
    {
        public static ShortcutKeyAppVariant ShortcutKeyAppVariant => ShortcutKeyAppVariant.Fix;

        public static MovieResolution GifMaxMovieResolution { get; } = MovieResolution.AvailableResolutions.Find(x => x.Height == 720);
    }
}
