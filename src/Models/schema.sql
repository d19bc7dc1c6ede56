-- The tables of HandymanDBEntities (Models/Entities.cs), under EF's default names.
CREATE TABLE "Users" ("id" integer PRIMARY KEY, "email" text, "password" text, "type" text,
    "status" boolean, "block" boolean);
CREATE TABLE "Customers" ("id" integer PRIMARY KEY, "name" text, "contact" text, "gender" text,
    "dob" timestamp, "image" text, "rating" double precision, "bookings" integer, "credit" integer);
CREATE TABLE "Handymen" ("id" integer PRIMARY KEY, "name" text, "contact" text, "gender" text,
    "dob" timestamp, "image" text, "rating" double precision, "bookings" integer, "credit" integer,
    "available" boolean, "range" integer, "lat" double precision, "long" double precision, "status" text,
    "joiningDate" timestamp DEFAULT CURRENT_DATE, "experience" integer NOT NULL DEFAULT 0);
CREATE TABLE "HandymanTypes" ("cid" serial PRIMARY KEY, "name" text, "image" text);
CREATE TABLE "Categories" ("cid" integer, "hid" integer, PRIMARY KEY ("cid", "hid"));
CREATE TABLE "Pricings" ("cid" integer, "hid" integer, "sub_service" text, "price" integer, "status" boolean,
    "unit" text, "newPrice" integer, "approval_status" text, PRIMARY KEY ("cid", "hid", "sub_service"));
CREATE TABLE "ServiceBookings" ("sid" serial PRIMARY KEY, "cid" integer NOT NULL, "hid" integer NOT NULL,
    "type" text, "clat" double precision, "clong" double precision, "status" text, "detail" text,
    "date" timestamp, "time" time, "billAmount" integer, "paidAmount" integer);
CREATE TABLE "BookingDetails" ("id" integer, "sub_service" text, "price" integer, "quantity" integer,
    PRIMARY KEY ("id", "sub_service"));
CREATE TABLE "Settings" ("id" integer PRIMARY KEY, "amount" integer NOT NULL);
CREATE TABLE "Complaints" ("id" serial PRIMARY KEY, "sid" integer NOT NULL, "title" text, "description" text);
CREATE TABLE "FavoritePlaces" ("id" integer, "name" text, "lat" double precision, "long" double precision,
    PRIMARY KEY ("id", "name"));
CREATE TABLE "Blockeds" ("cid" integer, "hid" integer, "reason" text, PRIMARY KEY ("cid", "hid"));

-- The cancellation charge that both cancellations take off a credit.
INSERT INTO "Settings" ("id", "amount") VALUES (1, 0);
