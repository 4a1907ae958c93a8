/*
 * Checks a tree's content against JSON schemata held by name. SetSchemata must supply the map
 * before either Validate overload runs. The parameterless overload reads the schema name from the
 * tree at the SchemaKey path, then validates through the named overload.
 */
using System;
using System.Collections.Generic;
using Mivavia.Logging;

using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Schema;

namespace Mivavia.Fio
{
    public class Validator : IValidator
    {
        public string SchemaKey { get; set; }
        private ITree valMap;
        private IDictionary<string, JSchema> schemata;
        private Manager log;


        public Validator(ITree tree)
        {
            this.valMap = tree;
            this.log = Manager.Instance;
            log.AddChannel("fio");
            log.AddChannelObserver("fio", new DefaultObserverStdout());
            // Runs on every construction and registers the license with the schema library again.
            RegisterLicense();
        }

      

        public void SetSchemata(IDictionary<string, JSchema> schemata)
        {
            this.schemata = schemata;
        }
        public bool Validate(string schema)
        {
            // An unknown name throws KeyNotFoundException, which neither overload catches.
            var jsonSchema = schemata[schema];
            var valToken = valMap.Map;
            if (valToken is null)
            {
                return false;
            }
            var valid= valToken.IsValid(jsonSchema);
            return valid;


        } 

        public bool Validate()
        {
            string schemaName;
            try
            {
                // Any exception while reading the name, such as no value at SchemaKey, is logged
                // at Info level and gives false.
                schemaName = valMap.GetElement(SchemaKey).ToString();
            }
            catch (Exception e)
            {
                log.Info("fio","No valid schema found",false);
                return false;
            }


            return Validate(schemaName);
           

        }

      

        public static void RegisterLicense()
        {
            const string licenseKey =
                "YOUR-JSON-SCHEMA-LICENSE-KEY";
            License.RegisterLicense(licenseKey);
        }
    }
}
