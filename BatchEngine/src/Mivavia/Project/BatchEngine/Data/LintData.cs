/*
 * Carries the apiversion, file and taskrunner Manager for a lint pass, with a finish flag that can
 * be set but never cleared.
 */
using Mivavia.Fio;
using Mivavia.Taskrunner;
using System;

namespace Mivavia.Project.BatchEngine.Data
{
    /// <summary>
    /// Like BuildData but also holds the taskrunner Manager that the lint pass uses.
    /// </summary>
    class LintData
    {
        readonly string apiversion = string.Empty;
        readonly IFile fiofile;
        readonly Manager taskrunner;
        bool finish = false;

        public string APIVersion { get { return apiversion; } }
        public IFile FIOFile { get { return fiofile; } }
        public Manager Taskrunner { get { return taskrunner; } }

        public LintData(string apiversion, IFile fiofile, Manager taskrunner)
        {
            // Construction fails on an empty apiversion, while fiofile and taskrunner are stored
            // without any null check.
            if (apiversion.Length == 0) { throw new ArgumentNullException("apiversion is empty"); }
            this.apiversion = apiversion;
            this.fiofile = fiofile;
            this.taskrunner = taskrunner;
        }

        /// <summary>
        /// Calling Finish again leaves the flag true, so repeated calls have no further effect.
        /// </summary>
        public void Finish()
        {
            finish = true;
        }

        public bool IsFinish()
        {
            return finish;
        }

    }
}
