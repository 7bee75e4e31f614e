-- Schema for smGetAuthorization (MySQL.cs): the database it connects to and one table with the columns
-- its INSERT names. The table name is the function's third argument (here: authorizations).
CREATE DATABASE IF NOT EXISTS example_authorization;
USE example_authorization;
CREATE TABLE IF NOT EXISTS authorizations (
    txtLoginName VARCHAR(255),
    txtWorkstation VARCHAR(255),
    txtCompany VARCHAR(255),
    txtSerialNumber VARCHAR(255),
    txtProduct VARCHAR(255),
    txtCADVersion VARCHAR(255),
    txtCADType VARCHAR(255),
    txtNote1 VARCHAR(255),
    txtNote2 VARCHAR(255),
    dtEntered DATETIME
);
