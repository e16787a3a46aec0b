/*
 * The kinds of content a node or connector can carry, video and audio.
 */
namespace SOLNOTEC.BaseClass.EntityModel.AV
{
    public enum SOLNOTECMediaDeviceContentAttribute
    {
        Video,
        Audio
    }
}
