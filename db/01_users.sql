USE pal;

CREATE TABLE pal_oUser (
  recId INT AUTO_INCREMENT PRIMARY KEY,
  name VARCHAR(100) NOT NULL DEFAULT '',
  surname VARCHAR(100) NOT NULL DEFAULT '',
  email VARCHAR(200) NOT NULL DEFAULT '',
  password VARCHAR(200) NOT NULL DEFAULT '',
  userType INT NOT NULL DEFAULT 1,
  customerCode VARCHAR(20) NOT NULL DEFAULT '',
  isSetup TINYINT(1) NOT NULL DEFAULT 0,
  isActive TINYINT(1) NOT NULL DEFAULT 1
);

CREATE TABLE pal_oSetup (
  recId INT AUTO_INCREMENT PRIMARY KEY,
  code VARCHAR(20) NOT NULL DEFAULT '',
  licenceKey VARCHAR(100) NOT NULL DEFAULT '',
  vatRate DECIMAL(10,2) NOT NULL DEFAULT 0,
  vatRegistered TINYINT(1) NOT NULL DEFAULT 0,
  isActive TINYINT(1) NOT NULL DEFAULT 1
);

-- userType: pNums.UserType (1 User, 2 ClientUser, 3 Staff, 4 Administrator, 5 superAdmin, 6 sys, 7 Evolution)
INSERT INTO pal_oUser (name, surname, email, password, userType, customerCode, isSetup) VALUES
  ('Sam', 'Staff', 'staff@example.com', 'staff-pass', 3, 'EVOL-1', 1),
  ('Una', 'User', 'user@example.com', 'user-pass', 1, 'EVOL-1', 0),
  ('Ada', 'Admin', 'admin@example.com', 'admin-pass', 4, 'EVOL-1', 1);

INSERT INTO pal_oSetup (code, licenceKey, vatRate, vatRegistered) VALUES ('EVOL-1', 'unlicensed', 15.00, 1);
