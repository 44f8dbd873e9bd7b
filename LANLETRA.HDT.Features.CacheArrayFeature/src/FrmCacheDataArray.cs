/*
 * A cache array form that passes false as the base form's third argument, where FrmCacheSubFields
 * passes true.
 */
using System.Windows.Forms;

namespace LANLETRA.HDT.Features.CacheArrayFeature
{
    public class FrmCacheDataArray : FrmCacheArray
    {
        public FrmCacheDataArray(string featureName, CacheArrayController c)
            : base(featureName, c, false)
        {
        }
    }
}
