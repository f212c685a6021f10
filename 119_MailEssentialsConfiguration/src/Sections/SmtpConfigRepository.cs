using System;
using System.Collections.Generic;
using System.Data.OleDb;
using MailEssentials.Logger;

namespace MailEssentials.Configuration.Sections
{
    /// <summary>
    /// Data access layer for SMTP configuration stored in the smtp_config table.
    /// Handles CRUD operations and records changes in the configuration history.
    /// </summary>
    public class SmtpConfigRepository
    {
        private static readonly ILogger Log = LogManager.GetLogger("SmtpConfigRepository");
        private readonly OleDbConnection _connection;
        private readonly SmtpConfigHistoryService _historyService;

        /// <summary>
        /// Initializes a new instance of the SmtpConfigRepository class
        /// </summary>
        /// <param name="connection">Open database connection</param>
        public SmtpConfigRepository(OleDbConnection connection)
        {
            if (connection == null)
            {
                throw new ArgumentNullException(nameof(connection));
            }

            _connection = connection;
            _historyService = new SmtpConfigHistoryService(connection);
        }

        /// <summary>
        /// Retrieves all SMTP configuration values from the database
        /// </summary>
        /// <returns>Dictionary mapping configuration keys to values</returns>
        public Dictionary<string, string> GetAllConfig()
        {
            Dictionary<string, string> config = new Dictionary<string, string>();

            try
            {
                using (OleDbCommand command = _connection.CreateCommand())
                {
                    command.CommandText = "SELECT [config_key], [config_value] FROM [smtp_config]";

                    using (OleDbDataReader reader = command.ExecuteReader())
                    {
                        while (reader != null && reader.Read())
                        {
                            string key = reader["config_key"].ToString();
                            object valueObj = reader["config_value"];
                            string value = valueObj != null ? valueObj.ToString() : string.Empty;
                            config[key] = value;
                        }
                    }
                }
            }
            catch (OleDbException ex)
            {
                Log.Error("Database error retrieving all SMTP configuration: {0}", ex);
                throw;
            }
            catch (Exception ex)
            {
                Log.Error("Unexpected error retrieving all SMTP configuration: {0}", ex);
                throw;
            }

            return config;
        }

        /// <summary>
        /// Retrieves a single configuration value by key
        /// </summary>
        /// <param name="key">Configuration key</param>
        /// <returns>Configuration value, or null if not found</returns>
        public string GetConfig(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                throw new ArgumentException("Key cannot be null or empty", nameof(key));
            }

            try
            {
                using (OleDbCommand command = _connection.CreateCommand())
                {
                    command.CommandText = "SELECT [config_value] FROM [smtp_config] WHERE [config_key] = @key";
                    command.Parameters.Add("@key", OleDbType.VarChar).Value = key;

                    object result = command.ExecuteScalar();
                    return result?.ToString();
                }
            }
            catch (OleDbException ex)
            {
                Log.Error("Database error retrieving SMTP configuration for key '{0}': {1}", key, ex);
                throw;
            }
            catch (Exception ex)
            {
                Log.Error("Unexpected error retrieving SMTP configuration for key '{0}': {1}", key, ex);
                throw;
            }
        }

        /// <summary>
        /// Retrieves a single configuration value and its type by key
        /// </summary>
        /// <param name="key">Configuration key</param>
        /// <returns>Tuple containing value and value_type; both items are null if key not found</returns>
        public Tuple<string, string> GetConfigWithType(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                throw new ArgumentException("Key cannot be null or empty", nameof(key));
            }

            try
            {
                using (OleDbCommand command = _connection.CreateCommand())
                {
                    command.CommandText = "SELECT [config_value], [value_type] FROM [smtp_config] WHERE [config_key] = @key";
                    command.Parameters.Add("@key", OleDbType.VarChar).Value = key;

                    using (OleDbDataReader reader = command.ExecuteReader())
                    {
                        if (reader != null && reader.Read())
                        {
                            object valueObj = reader["config_value"];
                            object typeObj = reader["value_type"];
                            string value = valueObj != null ? valueObj.ToString() : null;
                            string type = typeObj != null ? typeObj.ToString() : null;
                            return Tuple.Create(value, type);
                        }
                    }
                    return Tuple.Create((string)null, (string)null);
                }
            }
            catch (OleDbException ex)
            {
                Log.Error("Database error retrieving SMTP configuration with type for key '{0}': {1}", key, ex);
                throw;
            }
            catch (Exception ex)
            {
                Log.Error("Unexpected error retrieving SMTP configuration with type for key '{0}': {1}", key, ex);
                throw;
            }
        }

        /// <summary>
        /// Sets a configuration value (inserts or updates)
        /// </summary>
        /// <param name="key">Configuration key</param>
        /// <param name="value">Configuration value</param>
        /// <param name="valueType">Value type: String, Int, Boolean, EncryptedString</param>
        /// <param name="user">User making the change</param>
        public void SetConfig(string key, string value, string valueType, string user)
        {
            SetConfig(key, value, valueType, user, null);
        }

        /// <summary>
        /// Sets a configuration value (inserts or updates) with optional change type
        /// </summary>
        /// <param name="key">Configuration key</param>
        /// <param name="value">Configuration value</param>
        /// <param name="valueType">Value type: String, Int, Boolean, EncryptedString</param>
        /// <param name="user">User making the change</param>
        /// <param name="changeType">Optional change type (CREATE or UPDATE). If null, determined automatically.</param>
        public void SetConfig(string key, string value, string valueType, string user, string changeType)
        {
            if (string.IsNullOrEmpty(key))
            {
                throw new ArgumentException("Key cannot be null or empty", nameof(key));
            }

            if (string.IsNullOrEmpty(valueType))
            {
                throw new ArgumentException("ValueType cannot be null or empty", nameof(valueType));
            }

            try
            {
                // Check if key exists
                string oldValue = GetConfig(key);
                bool actuallyExists = oldValue != null;
                
                // Use provided changeType or determine from existence
                string changeTypeValue;
                if (!string.IsNullOrEmpty(changeType))
                {
                    changeTypeValue = changeType;
                }
                else
                {
                    changeTypeValue = actuallyExists ? "UPDATE" : "CREATE";
                }

                // Update the existing key, or insert it if it does not exist yet
                using (OleDbCommand command = _connection.CreateCommand())
                {
                    int rowsAffected;
                    
                    if (actuallyExists)
                    {
                        command.CommandText = @"UPDATE [smtp_config] 
                                          SET [config_value] = @value, 
                                              [value_type] = @valueType, 
                                              [modified_date] = @modifiedDate, 
                                              [modified_by] = @modifiedBy 
                                          WHERE [config_key] = @key";

                        command.Parameters.Add("@value", OleDbType.VarChar).Value = value ?? string.Empty;
                        command.Parameters.Add("@valueType", OleDbType.VarChar).Value = valueType;
                        command.Parameters.Add("@modifiedDate", OleDbType.Date).Value = DateTime.Now;
                        command.Parameters.Add("@modifiedBy", OleDbType.VarChar).Value = user ?? string.Empty;
                        command.Parameters.Add("@key", OleDbType.VarChar).Value = key;
                    }
                    else
                    {
                        command.CommandText = @"INSERT INTO [smtp_config] 
                                          ([config_key], [config_value], [value_type], [modified_date], [modified_by]) 
                                          VALUES (@key, @value, @valueType, @modifiedDate, @modifiedBy)";

                        command.Parameters.Add("@key", OleDbType.VarChar).Value = key;
                        OleDbParameter valueParam = command.Parameters.Add("@value", OleDbType.LongVarChar);
                        valueParam.Value = value ?? string.Empty;
                        command.Parameters.Add("@valueType", OleDbType.VarChar).Value = valueType;
                        command.Parameters.Add("@modifiedDate", OleDbType.Date).Value = DateTime.Now;
                        command.Parameters.Add("@modifiedBy", OleDbType.VarChar).Value = user ?? string.Empty;
                    }

                    rowsAffected = command.ExecuteNonQuery();
                    
                    // If UPDATE didn't affect any rows, verify the key still exists
                    if (actuallyExists && rowsAffected == 0)
                    {
                        Log.Warn("Update did not affect any rows for key '{0}'. Key exists: {1}", key, actuallyExists);
                        // Try to verify the key exists again (in case of race condition)
                        bool stillExists = ConfigExists(key);
                        Log.Warn("ConfigExists check for '{0}': {1}", key, stillExists);
                    }
                }

                // Record change in history (using the changeType we determined above)
                _historyService.RecordChange(key, oldValue, value, user, changeTypeValue);

                string loggedValue = valueType == "EncryptedString" ? "********" : value;
                Log.Info("SMTP config '{0}' set to '{1}' (type: {2}) by {3}", key, loggedValue, valueType, user);
            }
            catch (OleDbException ex)
            {
                Log.Error("Database error setting SMTP configuration for key '{0}': {1}", key, ex);
                throw;
            }
            catch (Exception ex)
            {
                Log.Error("Unexpected error setting SMTP configuration for key '{0}': {1}", key, ex);
                throw;
            }
        }

        /// <summary>
        /// Deletes a configuration value from the database
        /// </summary>
        /// <param name="key">Configuration key to delete</param>
        /// <param name="user">User making the change</param>
        public void DeleteConfig(string key, string user)
        {
            if (string.IsNullOrEmpty(key))
            {
                throw new ArgumentException("Key cannot be null or empty", nameof(key));
            }

            try
            {
                // Get old value for audit
                string oldValue = GetConfig(key);

                using (OleDbCommand command = _connection.CreateCommand())
                {
                    command.CommandText = "DELETE FROM [smtp_config] WHERE [config_key] = @key";
                    command.Parameters.Add("@key", OleDbType.VarChar).Value = key;

                    int rowsAffected = command.ExecuteNonQuery();

                    if (rowsAffected > 0)
                    {
                        // Record deletion in history
                        _historyService.RecordChange(key, oldValue, null, user, "DELETE");

                        Log.Info("SMTP config '{0}' deleted by {1}", key, user);
                    }
                }
            }
            catch (OleDbException ex)
            {
                Log.Error("Database error deleting SMTP configuration for key '{0}': {1}", key, ex);
                throw;
            }
            catch (Exception ex)
            {
                Log.Error("Unexpected error deleting SMTP configuration for key '{0}': {1}", key, ex);
                throw;
            }
        }

        /// <summary>
        /// Checks if a configuration key exists in the database
        /// </summary>
        /// <param name="key">Configuration key to check</param>
        /// <returns>True if key exists, false otherwise</returns>
        public bool ConfigExists(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                return false;
            }

            try
            {
                using (OleDbCommand command = _connection.CreateCommand())
                {
                    command.CommandText = "SELECT COUNT(*) FROM [smtp_config] WHERE [config_key] = @key";
                    command.Parameters.Add("@key", OleDbType.VarChar).Value = key;

                    object result = command.ExecuteScalar();
                    if (result == null || result == DBNull.Value)
                    {
                        return false;
                    }
                    
                    int count = Convert.ToInt32(result);
                    return count > 0;
                }
            }
            catch (OleDbException ex)
            {
                Log.Error("Database error checking if SMTP configuration key '{0}' exists: {1}", key, ex);
                throw;
            }
            catch (Exception ex)
            {
                Log.Error("Unexpected error checking if SMTP configuration key '{0}' exists: {1}", key, ex);
                throw;
            }
        }

        /// <summary>
        /// Gets the total count of configuration entries
        /// </summary>
        /// <returns>Number of configuration entries</returns>
        public int GetConfigCount()
        {
            try
            {
                using (OleDbCommand command = _connection.CreateCommand())
                {
                    command.CommandText = "SELECT COUNT(*) FROM [smtp_config]";
                    object result = command.ExecuteScalar();
                    if (result == null || result == DBNull.Value)
                    {
                        return 0;
                    }
                    return Convert.ToInt32(result);
                }
            }
            catch (OleDbException ex)
            {
                Log.Error("Database error getting SMTP configuration count: {0}", ex);
                throw;
            }
            catch (Exception ex)
            {
                Log.Error("Unexpected error getting SMTP configuration count: {0}", ex);
                throw;
            }
        }
    }
}
