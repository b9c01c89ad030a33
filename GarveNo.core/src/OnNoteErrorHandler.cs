/*
 * Handler signature for an exception tied to a sync mapping and subject; the ref cancel flag lets
 * the handler change the caller's variable.
 */
using System;


namespace GarveNo.core
{
    public delegate void OnNoteErrorHandler(Exception ex, DocumentSyncMapping feedMapping, string subject, ref bool cancel);
}
