/*
 * Implements the editFile plugin for API version 1. Lint checks the parameter map against a JSON
 * schema, and Run passes the same parameters to a new EditFile, which does the actual edit. Lint
 * and Run share no state.
 */
using Mivavia.Taskrunner.Plugin.V1;
using Newtonsoft.Json.Schema;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Collections.Generic;
using System;
namespace PluginEdit
{
    class V1 : IPlugin
    {
        public string GetName()
        {
            return "editFile";
        }

        public string GetVersion()
        {
            return "0.0.1";
        }

        /// <summary>
        /// Logs every schema validation message as an error before throwing, so all problems in the
        /// parameters are reported together rather than only the first.
        /// </summary>
        public void Lint(ISandbox sandbox, Mivavia.Fio.ITree parameter)
        {

            //Check json stract for correctness
            var schema = JSchema.Parse(@"{                
                'type': 'object',
                'properties': {
                    'operation': {
                        'type': 'string'
                    },
                    'fileType': {
                        'type': 'string',
                        'enum': ['yaml','text']
                    },
                    'filePath': {
                        'type': 'string'
                    },
                    'key': {
                        'type': 'string'
                    },
                    'line': {
                        'type': 'string'
                    },
                    'value': {
                        'type': 'string'
                    }
                },
                'oneOf':[
                {
                    'properties':{
                        'fileType': {
                            'const': 'yaml'
                        }
                    },
                    'if': {
                        'properties': {
                            'operation': { 
                                'const': 'delete' 
                            }
                        }
                    },
                    'then': {
                        'required': [
                            'operation',
                            'fileType',
                            'filePath',
                            'key'
                        ]
                    },
                    'else': {
                        'required': [
                            'operation',
                            'fileType',
                            'filePath',
                            'key',
                            'value'
                        ]
                    }
                },
                {
                    'properties':{
                        'fileType': { 
                            'const': 'text' 
                        }
                    },
                    'if': {
                        'properties': {
                            'operation': { 
                                'const': 'delete' 
                            }
                        }
                    },
                    'then': {
                        'required': [
                            'operation',
                            'fileType',
                            'filePath',
                            'line'
                        ],
                    },
                    'else': {
                        'required': [
                            'operation',
                            'fileType',
                            'filePath',
                            'line',
                            'value'
                        ]
                    }
                }
                ]
            }");
            // IsValid checks the parameter map and fills validation_messages with one entry per
            // violation.
            if (!parameter.Map.IsValid(schema, out IList<string> validation_messages))
            {
                foreach (string msg in validation_messages)
                {
                    sandbox.GetLoggingManager().Error("default", msg);
                }
                throw new Exception($"Validation for Plugin editFile failed");
            }
        }

        public void Run(ISandbox sandbox, Mivavia.Fio.ITree parameter)
        {
            // A new EditFile is created on each call, so nothing carries over between runs.
            var op = new EditFile();
            op.Run(sandbox, parameter);
        }

    }
}
