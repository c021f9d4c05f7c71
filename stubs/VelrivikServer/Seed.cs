// Stand-in for the app's server: the seed file format (seed.json), read once at start. Names link the entries
// (a container's Parent, Rights and Tags name users, groups and tags of the same database).
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using VelrivikApi.Data;

namespace VelrivikServer
{
    public class Seed
    {
        public List<SeedDatabase> Databases { get; set; } = new List<SeedDatabase>();
    }

    public class SeedDatabase
    {
        public string Name { get; set; }
        public bool Active { get; set; } = true;
        /// <summary>0 = an RSA key pair per container, 1 = an AES data key per container (MtoEncryptionVersion).</summary>
        public int EncryptionVersion { get; set; } = 1;
        public List<SeedUser> Users { get; set; } = new List<SeedUser>();
        public List<SeedGroup> Groups { get; set; } = new List<SeedGroup>();
        public List<SeedTag> Tags { get; set; } = new List<SeedTag>();
        public List<SeedContainer> Containers { get; set; } = new List<SeedContainer>();
        /// <summary>One policy per category: the VelrivikPolicy fields plus Category.</summary>
        public List<SeedPolicy> Policies { get; set; } = new List<SeedPolicy>();
        /// <summary>Name → value: a bool becomes a VelrivikOptionBoolean, a number a VelrivikOptionInteger, text a VelrivikOptionString.</summary>
        public Dictionary<string, JToken> Options { get; set; } = new Dictionary<string, JToken>();
        public List<SeedTemplateGroup> TemplateGroups { get; set; } = new List<SeedTemplateGroup>();
        public List<SeedDataImage> DataImages { get; set; } = new List<SeedDataImage>();
    }

    public class SeedUser
    {
        public string UserName { get; set; }
        public string Password { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        /// <summary>Base32 TOTP secret; a user with one logs in with password and one-time password.</summary>
        public string TotpSecret { get; set; }
        public bool MustChangePassword { get; set; }
    }

    public class SeedGroup
    {
        public string Name { get; set; }
        public string Parent { get; set; }
        public List<string> Members { get; set; } = new List<string>();
    }

    public class SeedTag
    {
        public string Name { get; set; }
        public int Color { get; set; }
        public bool SystemTag { get; set; }
    }

    public class SeedContainer
    {
        public string Name { get; set; }
        public string Description { get; set; }
        /// <summary>A VelrivikContainerType name: "Container" for a password, "Standard" for a form.</summary>
        public string ContainerType { get; set; } = "Container";
        /// <summary>Name of the form (another container) this one is made from.</summary>
        public string Form { get; set; }
        /// <summary>The user or group whose folder holds the container.</summary>
        public string Parent { get; set; }
        /// <summary>Users and groups with rights on it (default: the Parent): "name" has all rights, "name:RightRead, RightWrite" those.</summary>
        public List<string> Rights { get; set; }
        public DateTime? ValidUntil { get; set; }
        public List<string> Tags { get; set; } = new List<string>();
        public List<SeedItem> Items { get; set; } = new List<SeedItem>();
    }

    public class SeedItem
    {
        public string Name { get; set; }
        /// <summary>A VelrivikContainerItemType name; Password, SecurePassword and Secret values are stored encrypted.</summary>
        public string Type { get; set; } = "SingleLine";
        /// <summary>The value as text; a SingleLineDate's is a date, a Toggle's true or false.</summary>
        public string Value { get; set; }
        /// <summary>The rules of the item (a container made from a form takes those of the form's item).</summary>
        public bool Mandatory { get; set; }
        public int MaxLength { get; set; }
        public bool SecretValueRequiredReason { get; set; }
        /// <summary>A SingleChoice item's choices.</summary>
        public List<string> Choices { get; set; }
    }

    public class SeedPolicy : VelrivikPolicy
    {
        public string Category { get; set; }
    }

    public class SeedTemplateGroup
    {
        public string Name { get; set; }
        /// <summary>The user or group it belongs to, whose members get rights on data made with it.</summary>
        public string OrganisationUnit { get; set; }
        public string Parent { get; set; }
    }

    public class SeedDataImage
    {
        public string Name { get; set; }
        public string SearchValue { get; set; }
        public byte[] Icon { get; set; }
        public byte[] Logo { get; set; }
    }
}
