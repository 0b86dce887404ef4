/*
 * Code Contracts contract class for IDecodedRenderer. Render declares no condition, so its
 * throwing body only satisfies the interface.
 */
using System;

namespace ellaZa.Player.Contracts
{
    [System.Diagnostics.Contracts.ContractClassFor(typeof(IDecodedRenderer))]
    abstract class DecodedRendererContract : IDecodedRenderer
    {
        #region IDecodedRenderer Members

        public void Render(IDecodedFrameData frameData)
        {
            throw new NotImplementedException();
        }

        #endregion

    }
}
