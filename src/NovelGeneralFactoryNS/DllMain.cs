/*
 * Entry point that hands the framework this module's activity creator.
 */
namespace NovelGeneralFactoryNS
{
    public class DllMain
    {
        public NovelGeneralCreatorNS.INovelGeneralCreator CreateGFCreator()
        {
            return new NovelQCDetSystemShieldLeakageActivityNS.NovelGFCreator();
        }
    }
}
