/*
 * Checks a subsystem manifest: one method validates its XML against the package and subsystem
 * schemas, the other confirms that files named in an already parsed manifest exist in an unpacked
 * folder. The second method also opens the manifest's ADD installer database and checks that each
 * feature referenced by the property sets is defined there. That method gathers all problems into
 * a list, appends them to the ref error string and returns true only when the list is empty. The
 * two methods share no state and can be called in either order.
 */
using System;
using System.Collections.Generic;
using IxmeZo.ProductFrame.Deployment;
using System.IO;
using IxmeZo.ProductFrame.Common;

namespace IxmeZo.ProductFrame.Utilities
{
    public class SubsystemValidator
    {
        #region Methods
        /// <summary>
        /// Both schema files are passed together, package schema first, with the SubsystemManifest
        /// type name as the first argument; the result and any message come from XmlValidator.
        /// </summary>
        public bool ValidateManifestSchema(string strSubsystemManifestFile, string subsystemManifestSchemaFile, string packageManifestSchemaFile, ref string strErrorMessage)
        {
            XmlValidator xmlValidator = new XmlValidator();

            string[] arrSchemaXsds = new string[2] { packageManifestSchemaFile, subsystemManifestSchemaFile };

           return xmlValidator.ValidateAgainstXMLSchema(typeof(IxmeZo.ProductFrame.Deployment.SubsystemManifest).Name, strSubsystemManifestFile, arrSchemaXsds, ref strErrorMessage);
        }
        /// <summary>
        /// Collects every problem before reporting, so one call lists all missing files and
        /// features instead of stopping at the first.
        /// </summary>
        public bool ValidateIntercabReferences(SubsystemManifest sm, string strUnarchiveFolder, ref string strErrorMessage)
        {
            List<string> errorStrings = new List<string>();

            // Adds a trailing separator so plain concatenation with file names forms paths, e.g.
            // "pkg" plus "setup.msi" gives "pkg" + separator + "setup.msi".
            if (!strUnarchiveFolder.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                strUnarchiveFolder = strUnarchiveFolder + Path.DirectorySeparatorChar.ToString();
            }
            Console.WriteLine("\t\tVerifying existence of installer files...");
            MsiFile msiFile = null;
            // If several installer files have type ADD, the last one becomes msiFile; every
            // installer file is checked for existence whatever its type.
            foreach (MsiFile installerFile in sm.InstallerFiles)
            {
                if (installerFile.Type == MsiFile.InstallFileType.ADD)
                {
                    msiFile = installerFile;
                }
                String strFileName = strUnarchiveFolder + installerFile.FileName;
                FileInfo fi = new FileInfo(strFileName);
                if (!fi.Exists)
                {
                    errorStrings.Add("Installer File " + installerFile.FileName + " (" + installerFile.Type.ToString() + ") does not exist.");
                }
            }

            // have to have an MSI to check features
            if (msiFile != null)
            {
                List<MsiFeatureReference> dependentFeatures = new List<MsiFeatureReference>();
                List<MsiFeatureReference> newDependentFeatures = new List<MsiFeatureReference>();

                foreach (PropertySet propertySet in sm.PropertySets)
                {
                    dependentFeatures.AddRange(propertySet.DependentFeatures);
                }

                // Keeps only the first reference for each feature Id, so a feature named by two
                // property sets yields at most one error.
                foreach (MsiFeatureReference msiFeatureReference in dependentFeatures)
                {
                    bool alreadyKept = false;

                    foreach (MsiFeatureReference newMsiFeatureReference in newDependentFeatures)
                    {
                        if (newMsiFeatureReference.Id == msiFeatureReference.Id)
                        {
                            alreadyKept = true;
                            break;
                        }
                    }

                    // The reference is added only when its Id has not been kept yet.
                    if (!alreadyKept)
                        newDependentFeatures.Add(msiFeatureReference);
                }

                // Any exception while reading the database becomes a single error and skips the
                // feature comparisons; this includes an ADD file already reported missing above.
                try
                {
                    // get the MSI file and check the features - first get all the features
                    MsiFeatureNode[] msiRootFeatures = MsiDatabase.GetRootMSIFeatureNodesFromMSI(strUnarchiveFolder + msiFile.FileName);
                    // Feature Ids from the manifest are compared against this full list, which is
                    // built from the root nodes just read.
                    MsiFeatureReference[] msiAllFeatures = MsiDatabase.GetAllFeatures(msiRootFeatures, strUnarchiveFolder + msiFile.FileName);

                    foreach (MsiFeatureReference msiFeatureReference in newDependentFeatures)
                    {
                        bool found = false;

                        foreach (MsiFeatureReference testMsiFeatureReference in msiAllFeatures)
                        {
                            if (testMsiFeatureReference.Id == msiFeatureReference.Id)
                            {
                                found = true;
                                break;
                            }
                        }

                        if (!found)
                        {
                            errorStrings.Add("Feature '" + msiFeatureReference.Id + "' not found in Install Database file '" + msiFile.FileName);
                        }
                    }
                }
                catch(Exception e)
                {
                    errorStrings.Add("Installer Database " + msiFile.FileName + " could not be opened.  " + e.Message);
                }
            }

          
            Console.WriteLine("\t\tVerifying existence of custom install scripts...");
            foreach (InstallScript scriptFile in sm.CustomScripts)
            {
                String strFileName = strUnarchiveFolder + scriptFile.FileName;
                FileInfo fi = new FileInfo(strFileName);
                if (!fi.Exists)
                {
                    errorStrings.Add("Install Script " + scriptFile.FileName + " (" + scriptFile.Type.ToString() + ") does not exist.");
                }
            }

            // Each error is followed by CRLF and appended after any text the caller already placed
            // in strErrorMessage; a null starting value concatenates as empty.
            foreach (string error in errorStrings)
            {
                strErrorMessage = strErrorMessage + error + "\r\n";
            }
            return errorStrings.Count == 0;
        }
        #endregion
    }
}
