namespace Seldelio.DctEthernetComms.Interfaces
{
    /// <summary>
    /// Helpers for decoding drive image and text bytes.
    /// </summary>
    public interface IUtilityServices
    {        
        /// <summary>
        /// Method to decode the returned jpg image bytes into a BitmapImage
        /// </summary>
        /// <param name="byteArrayIn">Image byte array</param>
        System.Windows.Media.Imaging.BitmapImage ByteArrayToImage(byte[] byteArrayIn);
        
        /// <summary>
        /// Converts a byte array to a string with a zero terminator
        /// </summary>
        string ByteArrayToString(byte[] ba);
    }
}
