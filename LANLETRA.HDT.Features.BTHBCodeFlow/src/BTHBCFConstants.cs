/*
 * Declares two string constants, "Target" and "User", with no behavior.
 */
namespace LANLETRA.HDT.Features.BTHBCodeFlow
{
    public class BTHBCFConstants
    {
        public const string TARGET = "Target";
        public const string USER = "User";
    }
}
