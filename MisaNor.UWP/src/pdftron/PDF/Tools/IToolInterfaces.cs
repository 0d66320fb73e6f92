/*
 * Declares handlers carrying an added signature annotation or a flag for adding a signature.
 */
namespace pdftron.PDF.Tools
{
    public delegate void SignatureAddedHandler(object sender, AnnotEdit signature);

    public delegate void SignatureChangedHandler(object sender, bool addSignature);
}
