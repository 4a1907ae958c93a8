/*
 * Checks a parsed file against JSON schemas chosen by its apiversion field. Validate first
 * confirms that apiversion exists as a string, reads it, and dispatches to one of four schema
 * checks; an unknown version yields false. Every check replaces the file validator's schemata with
 * a single "validate" entry and validates against it. Each call therefore overwrites whatever
 * schema the previous call installed.
 */
using System.Collections.Generic;
using Mivavia.Fio;
using Newtonsoft.Json.Schema;

namespace Mivavia.Project.BatchEngine.Formats
{
    public class Validator
    {
        /// <summary>
        /// This schema requires only a string apiversion; other keys are allowed because
        /// additionalProperties is not restricted.
        /// </summary>
        public static bool HasApiversion(IFile fiofile)
        {
            JSchema apischema = JSchema.Parse(@"{
              'type': 'object',
              'properties': {
                'apiversion': {'type':'string'}
              },
               'required': ['apiversion']
            }");
            // SetSchemata gets a fresh dictionary, so the file's validator holds only this schema
            // under the key "validate" until the next check replaces it.
            fiofile.Validator.SetSchemata(new Dictionary<string, JSchema> { { "validate", apischema } });
            return fiofile.Validator.Validate("validate");
        }

        public static bool Validate(IFile fiofile)
        {
            if (HasApiversion(fiofile))
            {
                // The cast relies on GetElement returning the string value that HasApiversion just
                // confirmed.
                var apiversion = (string)fiofile.Tree.GetElement("apiversion");
                // Matching is exact and case-sensitive. For example,
                // "mivavia/kubeops/batchengine/batch/V1" matches no case and falls through to
                // false.
                switch (apiversion)
                {
                    case "mivavia/kubeops/batchengine/batch/v1":
                        return BatchV1(fiofile);
                    case "mivavia/kubeops/batchengine/batch/v2":
                        return BatchV2(fiofile);
                    case "mivavia/kubeops/batchengine/plugin/template/v1":
                        return TemplateV1(fiofile);
                    case "mivavia/kubeops/batchengine/plugin/template/v2":
                        return TemplateV2(fiofile);
                }
            }
            return false;
        }

        /// <summary>
        /// Batch v1 requires apiversion, name, description, version and run, where run is an array.
        /// import and includes are optional objects whose files must be an array or null.
        /// additionalProperties false applies only at the top level, so unknown keys inside import
        /// or includes still pass.
        /// </summary>
        public static bool BatchV1(IFile fiofile)
        {
            JSchema batchschema = JSchema.Parse(@"
                {'type': 'object',
                'properties': {
	                'apiversion': {'type':'string'},
   	                'name': {'type': 'string'},
   	                'description': {'type': 'string'},
                    'version': {'type': 'string'},
                    'import' :{'type': 'object',
    	                'properties': {
        	                'files' : {'type': ['array', 'null']},
                            'containers': { 'type': ['object','null']},
                        },
                     },
  	                'includes': {'type': 'object',
    	                'properties': {
          	                'files': { 'type': ['array', 'null']},
                            'containers': { 'type': ['object','null']},
      	                },
  	                },
                    'run' : {'type' : ['array']},
                },
                'required' : ['apiversion', 'name', 'description', 'version', 'run'],
                'additionalProperties' : false
                }
            ");
            fiofile.Validator.SetSchemata(new Dictionary<string, JSchema> { { "validate", batchschema } });
            var validate = fiofile.Validator.Validate("validate");
            return validate;
        }

        /// <summary>
        /// Identical to BatchV1 except that import.files and includes.files must be an object or
        /// null instead of an array, so a v1-style file list fails here.
        /// </summary>
        public static bool BatchV2(IFile fiofile)
        {
            JSchema batchschema = JSchema.Parse(@"
                {'type': 'object',
                'properties': {
	                'apiversion': {'type':'string'},
   	                'name': {'type': 'string'},
   	                'description': {'type': 'string'},
                    'version': {'type': 'string'},
                    'import' :{'type': 'object',
    	                'properties': {
        	                'files' : {'type': ['object','null']},
                            'containers': { 'type': ['object','null']},
                        },
                     },
  	                'includes': {'type': 'object',
    	                'properties': {
          	                'files': { 'type': ['object','null']},
                            'containers': { 'type': ['object','null']},
      	                },
  	                },
                    'run' : {'type' : ['array']},
                },
                'required' : ['apiversion', 'name', 'description', 'version', 'run'],
                'additionalProperties' : false
                }
            ");
            fiofile.Validator.SetSchemata(new Dictionary<string, JSchema> { { "validate", batchschema } });
            var validate = fiofile.Validator.Validate("validate");
            return validate;
        }

        /// <summary>
        /// Plugin template v1 requires only apiversion. includes.files, if present, is an array
        /// whose items must each be an object or null. No top-level key other than apiversion and
        /// includes is allowed.
        /// </summary>
        public static bool TemplateV1(IFile fiofile)
        {
            JSchema pluginschema = JSchema.Parse(@"
                {'type': 'object',
                    'properties': {
                      'apiversion': {'type':'string'},
                        'includes': {'type': 'object',
                          'properties': {
                            'files' : { 
                              'type': ['array','null'],
                                'items': {
                                  'type': ['object','null']
                                }
                            },

                              'containers': {
                                'type': ['object','null'],
                              }
                          },
                                    }
                    },
                      'required' : ['apiversion'],
                        'additionalProperties' : false
                }
            ");
            fiofile.Validator.SetSchemata(new Dictionary<string, JSchema> { { "validate", pluginschema } });
            return fiofile.Validator.Validate("validate");
        }

        /// <summary>
        /// Template v2 differs from v1 in taking includes.files as an object or null rather than an
        /// array.
        /// </summary>
        public static bool TemplateV2(IFile fiofile)
        {
            JSchema pluginschema = JSchema.Parse(@"
                {'type': 'object',
                'properties': {
	                'apiversion': {'type':'string'},
  	                'includes': {'type': 'object',
    	                'properties': {
          	                'files': { 'type': ['object','null']},
                            'containers': { 'type': ['object','null']},
      	                },
  	                }
                },
                'required' : ['apiversion'],
                'additionalProperties' : false
                }
            ");
            fiofile.Validator.SetSchemata(new Dictionary<string, JSchema> { { "validate", pluginschema } });
            return fiofile.Validator.Validate("validate");
        }
    }
}
