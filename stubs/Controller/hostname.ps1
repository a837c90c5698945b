# Device script of the controller stand-in: reports the name of the computer it runs on.
hostname
