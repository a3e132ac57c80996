/*
 * Declares an internal class with no members, fields or behavior.
 */
using SkiaSharp;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace LorriLin.Code
{
    class PhotoCropperCanvasView
    {
    }
}
