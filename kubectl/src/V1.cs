/*
 * Exposes the kubectl plugin through the IPlugin interface. It provides a fixed name and a version
 * read from the assembly's informational version attribute. Lint checks the parameter map against
 * a JSON schema, and Run lints and then passes the parameters to Kubectl.Execute. Because Run
 * lints first, parameters that fail the schema stop the step before any kubectl process is
 * started.
 */
using System.Reflection;
using Mivavia.Fio;
using Mivavia.Taskrunner.Plugin.V1;
using Newtonsoft.Json.Schema;


namespace kubectl;

 public class V1 : IPlugin
    {
        public string GetName()
        {
            return "kubectl";
        }

        public string GetVersion()
        {
            return typeof(V1).Assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()!
                .InformationalVersion;
        }

        /// <summary>
        /// The schema rejects any key not listed, such as a misspelled option, and lets sudo be
        /// either a boolean or the string true or false; only operation is required here, so a
        /// missing resource passes and is rejected later by Execute.
        /// </summary>
        public void Lint(ISandbox sandbox, ITree parameter)
        {
            //The operation to be executed must always be present
            JSchema rules = JSchema.Parse(@"{
              'type': 'object',
              'properties': {
                'operation': {
                  'type': 'string',
                },
                'resource': {
                  'type': 'string'
                },
                'verb': {
                  'type': 'string'
                },
                'flags': {
                  'type': 'string'
                },
                'outputVar': {
                  'type': 'string'
                },
                'outputFile': {
                  'type': 'string'
                },
                'resourceName': {
                  'type': 'string'
                },
                'sudo': {
                  'oneOf':[
                    {
                      'type': 'string',
                      'enum': [
                        'true',
                        'false'
                      ]
                    },
                    {
                      'type': 'boolean'
                    }
                  ]
                },
                'sudoPassword': {
                  'type': 'string'
                }
              },
              'additionalProperties': false,
              'required': ['operation'] 
            }");

            var contract = parameter.Map;

            // Every schema error is logged on the default channel before one generic exception is
            // thrown, so the details appear only in the log.
            if (!contract.IsValid(rules, out IList<string> errorMessages))
            {
                foreach (string message in errorMessages)
                {
                    sandbox.GetLoggingManager().Error("default", message);
                }

                throw new Exception("Validation for Plugin kubectl failed");
            }
        }



        public void Run(ISandbox sandbox, ITree parameter)
        {

            //If the ymal refecrence is not following the lint rule 
            //We are not capturing until the exception.
            Lint(sandbox, parameter);

            try
            {
                var kubectl = new Kubectl();
                kubectl.Execute(sandbox, parameter);
                
            }
            catch (Exception ex)
            {
                sandbox.GetLoggingManager().Error("default", "Error running the kubectl plugin: " + ex.Message);
                // Rethrowing after logging lets the task runner still see the step fail.
                throw;
            }


        }
    }
