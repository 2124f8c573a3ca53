// Stand-in for Forms9Patch.Label: a Xamarin.Forms label with the line count and the smallest font size that
// fitting the text may shrink it to.
namespace Forms9Patch
{
    public class Label : Xamarin.Forms.Label
    {
        public int Lines { get; set; }
        public double MinFontSize { get; set; }
    }
}
