-- LFS Mail's database, its user and the mail table, as config.txt's custom settings name them.
CREATE DATABASE IF NOT EXISTS lfsmail;
CREATE USER IF NOT EXISTS 'lfsmail'@'localhost' IDENTIFIED BY 'lfsmail';
CREATE USER IF NOT EXISTS 'lfsmail'@'127.0.0.1' IDENTIFIED BY 'lfsmail';
GRANT ALL PRIVILEGES ON lfsmail.* TO 'lfsmail'@'localhost';
GRANT ALL PRIVILEGES ON lfsmail.* TO 'lfsmail'@'127.0.0.1';
CREATE TABLE IF NOT EXISTS lfsmail.mail (
    mailid INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    destplayer VARCHAR(24) NOT NULL,
    srcplayer VARCHAR(24) NOT NULL,
    subject VARCHAR(96) NOT NULL,
    contents TEXT NOT NULL,
    isread CHAR(1) NOT NULL,
    in_del CHAR(1) NOT NULL,
    out_del CHAR(1) NOT NULL,
    date DATETIME NOT NULL
);
