/*
 * Declares JSON checks against named JSchema objects, selected by SchemaKey or by name, returning
 * bool.
 */
using Newtonsoft.Json.Schema;
using System.Collections.Generic;

namespace Mivavia.Fio
{
    public interface IValidator
    {
        string SchemaKey
        {
            get;
            set;
        }

        void SetSchemata(IDictionary<string, JSchema> schemata);
        bool Validate(string schema);
        bool Validate();
    }
}
