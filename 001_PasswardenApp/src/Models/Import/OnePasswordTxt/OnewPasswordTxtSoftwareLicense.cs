/*
 * Builds a software-licence record from the tokens handed to the base constructor. SetTitle and
 * each PutValue get a fixed label string, e.g. "website" for the "url" key, not a value read in
 * this class. PutLastTokensToNotesValue runs after all of them.
 */
using System;
using System.Collections.Generic;

namespace Passwarden.App.Models.Import.OnePasswordTxt
{
    public class OnewPasswordTxtSoftwareLicense : OnePasswordTxtBase
    {
        public OnewPasswordTxtSoftwareLicense(List<KeyValuePair<string, string>> tokens) : base(tokens)
        {

        }

        public override RpcClientExtended.DataObjects.RecordType Convert(RpcClientExtended.DataObjects.RpcVault vault)
        {
            RecordType = syncService.CreateNewLocalRecord(vault, (int)RpcClientExtended.DataObjects.RecordInnerType.SoftwareLicence);
            SetTitle("title");
            PutValue("licensed_to", "licensed to");
            PutValue("company", "company");
            PutValue("version", "version");
            PutValue("license_key", "license key");
            PutValue("url", "website");
            PutValue("registered_email", "registered email");

            PutLastTokensToNotesValue();

            return RecordType;
        }
    }
}
