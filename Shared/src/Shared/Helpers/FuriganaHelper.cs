/*
 * Bundles two strings, Kj and K, with the Color to draw them in; the constructor copies its three
 * arguments into matching public fields.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;


namespace Shared.Helpers
{
    public class FuriganaData
    {
        public string Kj;
        public string K;
        public Microsoft.Maui.Graphics.Color Color;
        
        public FuriganaData(string kj, string k, Microsoft.Maui.Graphics.Color color)
        {
            Kj = kj;
            K = k;
            Color = color;
        }
    }
}
