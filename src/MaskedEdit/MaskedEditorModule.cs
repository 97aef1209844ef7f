/*
 * Registers one controller, MaskedEditWithMaskedEditorFrameBinder, with the composition batch
 * passed in.
 */
using SolmeTix;
using SolmeTix.MaskedEdit;

namespace SolmeTix.MaskedEdit
{
    public class MaskedEditorModule : Module
    {
        public override void RegisterServices(ICompositionBatch batch)
        {
            // A factory lambda is passed, so no binder is built at registration itself.
            batch.RegisterController<MaskedEditWithMaskedEditorFrameBinder>(() => new MaskedEditWithMaskedEditorFrameBinder());
        }
    }
}
