/*
 * Holds one user record: an id, a name, the stored password bytes and the transform that produced
 * them, plus an ownership check against a variable. SetNewPassword stores salted PBKDF2 output.
 * CheckPassword derives bytes from a candidate password with the same transform, reusing the salt
 * at the head of the stored value for PBKDF2, then compares them byte by byte with the stored
 * bytes. DeepClone gives the copy its own password array.
 */
using System;
using System.Text;
using System.Security.Cryptography;

namespace RALROVO.Db.Server.Infrastructure
{
    public class User
    {
        /// <summary>
        /// Guards the one shared SHA1 instance, because a single hash algorithm object must not run
        /// ComputeHash on several threads at once.
        /// </summary>
        private static object m_Sha1Lock;

        private static SHA1Managed m_Sha1ManagedInstance;

        static User()
        {
            m_Sha1Lock = new object();
            m_Sha1ManagedInstance = new SHA1Managed();
        }

        private static byte[] GetSha1(byte[] password)
        {
            if (password == null)
            {
                return null;
            }

            lock (m_Sha1Lock)
            {
                return m_Sha1ManagedInstance.ComputeHash(password);
            }
        }

        private const int Pbkdf2SaltLength = 16;

        private const int Pbkdf2HashLength = 32;

        private const int Pbkdf2Iterations = 10000;

        /// <summary>
        /// Returns the salt followed by the PBKDF2 (HMAC-SHA256) hash of the password. The salt is new
        /// and random when stored is null, else it is the one that heads the stored value.
        /// </summary>
        private static byte[] GetPbkdf2(byte[] password, byte[] stored)
        {
            // The result is laid out as salt then hash: bytes 0–15 hold the salt and bytes 16–47
            // the derived key, 48 bytes in all.
            byte[] salt = new byte[Pbkdf2SaltLength];
            if (stored == null)
            {
                using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
                {
                    rng.GetBytes(salt);
                }
            }
            else
            {
                // Only the first 16 bytes of a stored 48-byte value are copied. If a stored value
                // is shorter than 16 bytes, the rest of the salt stays zero.
                Array.Copy(stored, salt, Math.Min(stored.Length, salt.Length));
            }

            using (Rfc2898DeriveBytes pbkdf2 = new Rfc2898DeriveBytes(password, salt, Pbkdf2Iterations, HashAlgorithmName.SHA256))
            {
                byte[] result = new byte[Pbkdf2SaltLength + Pbkdf2HashLength];
                salt.CopyTo(result, 0);
                // The same password, salt and iteration count always yield the same 32 bytes,
                // which is what lets CheckPassword compare results.
                pbkdf2.GetBytes(Pbkdf2HashLength).CopyTo(result, Pbkdf2SaltLength);
                return result;
            }
        }

        private PasswordTransform m_PasswordTransform;

        public PasswordTransform PasswordTransform
        {
            get { return m_PasswordTransform; }
            set { m_PasswordTransform = value; }
        }

        private Guid m_Id;     

        public Guid Id
        {
            get { return m_Id; }
            set { m_Id = value; }
        }

        private string m_Name;

        /// <summary>
        /// Gets or sets the user name. Cannot be null.
        /// </summary>
        public string Name
        {
            get { return m_Name; }
            set
            {
                CheckNameParameter(value);
                m_Name = value;
            }
        }

        /// <summary>
        /// Must be set, either here or through SetNewPassword, before CheckPassword or DeepClone is
        /// used; the parameterless constructor leaves it null.
        /// </summary>
        private byte[] m_Password;

        public byte[] Password
        {
            get { return m_Password; }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("password");
                }
                m_Password = value;
            }
        }

        public User()
        {
        }

        public User(string name, string password, PasswordTransform transformation)
        {
            m_Id = Guid.NewGuid();

            m_Name = name;

            CheckNameParameter(name);
            SetNewPassword(password, transformation);
        }

        public void SetNewPassword(string password, PasswordTransform transformation)
        {
            CheckPasswordParameter(password);

            // A new password is always stored in the standard (salted PBKDF2) form, whatever
            // transformation is asked for; ClearText and SHA1 are only checked, for users stored so.
            m_PasswordTransform = PasswordTransform.Standard;

            // Passing null as the stored value makes GetPbkdf2 draw a fresh random salt, so
            // setting the same password twice stores different bytes.
            byte[] newPasswordValue = CreatePasswordBytes(password, null);

            m_Password = newPasswordValue;
        }

        private static void CheckNameParameter(string name)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }
        }

        private static void CheckPasswordParameter(string password)
        {
            if (string.IsNullOrEmpty(password))
            {
                throw new ArgumentNullException("password");
            }
        }

        private byte[] CreatePasswordBytes(string password, byte[] stored)
        {
            byte[] passwordBytes = Encoding.UTF8.GetBytes(password);

            // The branch is chosen from the field, so a user loaded from storage must have
            // PasswordTransform set before CheckPassword is called.
            switch (m_PasswordTransform)
            {
                case PasswordTransform.Text:
                    break;
                case PasswordTransform.SHA1:
                    passwordBytes = GetSha1(passwordBytes);
                    break;
                default:
                    // Every value other than Text and SHA1 is rewritten to PBKDF2 here, during
                    // checks as well as when a password is set.
                    m_PasswordTransform = PasswordTransform.PBKDF2;

                    passwordBytes = GetPbkdf2(passwordBytes, stored);
                    break;
            }

            return passwordBytes;
        }

        public bool CheckPassword(string password)
        {
            CheckPasswordParameter(password);

            // The stored value supplies the salt for the PBKDF2 branch; the Text and SHA1 branches
            // ignore it.
            byte[] passwordBytes = CreatePasswordBytes(password, m_Password);

            // For PBKDF2 both arrays are 48 bytes long, so a length mismatch here means the stored
            // value came from a different transform.
            if (this.m_Password.Length != passwordBytes.Length)
                return false;

            for (int i = 0; i < this.m_Password.Length; ++i)
            {
                if (this.m_Password[i] != passwordBytes[i])
                {
                    return false;
                }
            }

            return true;
        }

        public bool HasAccessTo(Variable variable)
        {
            if (variable == null)
            {
                throw new ArgumentNullException("variable");
            }
            // Access is granted only to the owner: the user id must equal the variable's UserId.
            return this.Id == variable.UserId;
        }

        public User DeepClone()
        {
            User user = new User();
            user.m_Id = this.m_Id;
            user.m_Name = m_Name;
            // A fresh array is made so that changing the clone's password bytes cannot alter this
            // user's.
            user.m_Password = new byte[m_Password.Length];
            m_Password.CopyTo(user.m_Password, 0);
            user.m_PasswordTransform = this.m_PasswordTransform;
            return user;
        }

        public override string ToString()
        {
            return string.Format("{0}", this.m_Name);
        }
    }
}
