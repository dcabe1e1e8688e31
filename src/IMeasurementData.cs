namespace Stratosphere
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// The add-in's automation object, through which the workbook's functions read layers
    /// </summary>
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IMeasurementData
    {
        string LayerTitle(string projectId, string layerId);

        decimal MeasurementValue(string projectId, string layerId, MeasurementTypes measurementType);
    }

    [ComVisible(true)]
    public enum MeasurementTypes
    {
        Area,
        Length,
        Count
    }
}
