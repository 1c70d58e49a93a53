namespace NovelGeneralFactoryNS
{
    public class DllMain
    {
        /// <summary>
        /// Entry point the framework calls to obtain this module's creator.
        /// </summary>
        public NovelGeneralCreatorNS.INovelGeneralCreator CreateGFCreator()
        {
            NovelQCDetSystemShieldLeakageActivityNS.NovelGFCreator creator = new NovelQCDetSystemShieldLeakageActivityNS.NovelGFCreator();
            return creator;
        }
    }
}
