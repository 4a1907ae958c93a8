/*
 * Holds a build pass's apiversion and file, plus a one-way finish flag that Finish sets and
 * IsFinish reads; nothing resets it.
 */
using Mivavia.Fio;
using System;

namespace Mivavia.Project.BatchEngine.Data
{
    class BuildData
    {
        readonly string apiversion = string.Empty;
        readonly IFile fiofile;
        bool finish = false;

        public string APIVersion { get { return apiversion; } }
        public IFile FIOFile { get { return fiofile; } }

        public BuildData(string apiversion, IFile fiofile)
        {
            // An empty apiversion is rejected here; a null one fails earlier, at .Length.
            if (apiversion.Length == 0) { throw new ArgumentNullException("apiversion is empty"); }
            this.apiversion = apiversion;
            this.fiofile = fiofile;
        }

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
