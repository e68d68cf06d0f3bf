-- The site's database and its account (run by scripts/start.sh as the server's root).
DROP DATABASE IF EXISTS pal;
CREATE DATABASE pal CHARACTER SET utf8mb4;
CREATE USER IF NOT EXISTS 'pal'@'127.0.0.1' IDENTIFIED BY 'pal';
CREATE USER IF NOT EXISTS 'pal'@'localhost' IDENTIFIED BY 'pal';
GRANT ALL ON pal.* TO 'pal'@'127.0.0.1';
GRANT ALL ON pal.* TO 'pal'@'localhost';
