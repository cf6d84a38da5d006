create table manager (
    managername nvarchar(50) not null,
    managerpassword nvarchar(100) not null,
    addtime datetime
);
create table reglog (
    addtime datetime,
    information nvarchar(4000)
);
create table soft (
    id int identity(1,1) primary key,
    softname nvarchar(100) not null,
    softver real,
    price real,
    regaddess nvarchar(255),
    downaddess nvarchar(255),
    addtime datetime
);
