CREATE TABLE People (
    Id INT NOT NULL,
    Name VARCHAR(100),
    Joined DATETIME
);
