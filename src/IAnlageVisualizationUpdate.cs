/*
 * Contract for an object that can be told to update and reports a name string.
 */
namespace ObsaNor
{
    public interface IAnlageVisualizationUpdate
    {
        void DoUpdate();
        string AnlageName
        { get; }
    }
}
