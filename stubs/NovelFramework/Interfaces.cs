// Stand-in for the workstation's interface libraries (NovelProtocolInterface,
// NovelGeneralCreatorNS, NovelImageInterface): only the members the plug-in uses.
using NovelImageObjectNS;

namespace NovelProtocolInterface
{
    /// <summary>
    /// An activity as the workstation's panels hold it.
    /// </summary>
    public interface INovelActivity
    {
    }

    /// <summary>
    /// The panel an activity shows; the activity sets it up and sends it update commands.
    /// </summary>
    public interface INovelActivityDisplayWidget
    {
        INovelActivity Activity { get; set; }
        string Title { get; set; }
        void Show(bool bShow);
        void UpdatePanel(string updateContent = "");
    }
}

namespace NovelGeneralCreatorNS
{
    /// <summary>
    /// What a plug-in's DllMain.CreateGFCreator hands the workstation: the class names it can
    /// create, and the factory for them.
    /// </summary>
    public interface INovelGeneralCreator
    {
        string[] GFClassList { get; set; }
        object CreateObject(string strClassName);
    }
}

namespace NovelImageInterface
{
    /// <summary>
    /// The image view of a panel: the instances it shows.
    /// </summary>
    public interface INovelGeneralImageViewController
    {
        void ClearImageContainers();
        void AddImageContainer(NovelInstance inst);
    }
}
