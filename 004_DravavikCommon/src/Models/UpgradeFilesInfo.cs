/*
 * Describes an upgrade file by file name, product and version. It also lists the products the file
 * includes, each with its own name and version.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace Dravavik.Common.Models
{
    public class UpgradeFilesInfo
    {
        public string FileName { get; set; }
        public string ProductName { get; set; }
        public VersionInfo Version { get; set; }
        public List<IncludeProductsModel> IncludedProducts { get; set; }


    }
    public class IncludeProductsModel
    {
        public string Name { get; set; }
        public VersionInfo Version { get; set; }


    }
}
