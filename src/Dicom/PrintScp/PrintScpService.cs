namespace Dicom.PrintScp
{
    /// <summary>
    /// The DICOM print SCP.
    /// </summary>
    public class PrintScpService
    {
        /// <summary>
        /// Whether the film being printed came through the Basic Color Print Management Meta SOP
        /// class.
        /// </summary>
        public static bool IsColorImageBoxRequest;
    }
}
