/*
 * A cache array form that passes true as the base form's third argument, where FrmCacheDataArray
 * passes false.
 */
using System.Windows.Forms;

namespace LANLETRA.HDT.Features.CacheArrayFeature
{
    public class FrmCacheSubFields : FrmCacheArray
    {
        public FrmCacheSubFields(string featureName, CacheArrayController c)
            : base(featureName, c, true)
        {
        }
    }
}
