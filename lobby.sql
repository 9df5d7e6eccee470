-- The lobby table: one row for each id that a lobby holds, until it expires. The four columns the
-- program reads are named by their hidden names' text: id, lobby name, kind, category (group).
CREATE TABLE IF NOT EXISTS lobby_rows (
	`-1990991308` INT NOT NULL PRIMARY KEY,
	`-1990991294` VARCHAR(255) NOT NULL,
	`-1990991254` VARCHAR(64) NOT NULL,
	`-1990991244` VARCHAR(255) NOT NULL,
	code INT NOT NULL,
	expires DATETIME NOT NULL
);
